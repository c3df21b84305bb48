using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using UnityEngine;

[Serializable]
public class TokenObject
{
    public string deviceIdentifier = "";
    public string deviceToken = "";
    public string licenseKey = "";
    public string deviceHash = "";
    public string stripeSessionID = "";
    public string receipt = "";

    /// <summary>
    /// The stored hash covers id, token, license key and this device's identifier. On a mismatch
    /// the id, token and hash are cleared and re-saved, while the license key is kept. A non-empty
    /// token marks the full version.
    /// </summary>
    public void LoadToken()
    {
        //copy saved values from the saved pref
        deviceIdentifier = SecurePrefs.GetString("SOLTARA_DEVICE_ID", "");
        deviceToken = SecurePrefs.GetString("SOLTARA_DEVICE_TOKEN", "");
        licenseKey = SecurePrefs.GetString("SOLTARA_LICENSE_KEY", "");
        //check if the hash is saved and still intact (no need for more than a layer or two of hashing for something as unimportant as token integrity)
        deviceHash = SecurePrefs.GetString("SOLTARA_AUTH_HASH", "");
        stripeSessionID = SecurePrefs.GetString("SOLTARA_STRIPE_SESSION", "");
        receipt = SecurePrefs.GetString("SOLTARA_RECEIPT", "");

        if (Purchasing.SHA256(deviceIdentifier + deviceToken + licenseKey + SystemInfo.deviceUniqueIdentifier) != deviceHash)
        {
            Debug.Log("token mismatch! Resetting!");
            deviceIdentifier = "";
            deviceToken = "";
            deviceHash = "";
            UpdateToken("{}");
        }

        if (deviceToken != "")
        {
            Purchasing.isFreeVersion = false;
        }
    }

    public void UpdateToken() { UpdateToken("{}"); }

    public void UpdateToken (string incomingJSON)
    {
        try
        {
            // Only fields present in the JSON are overwritten, so "{}" just re-saves the current
            // values with a fresh hash. Values are saved even when parsing fails.
            JsonUtility.FromJsonOverwrite(incomingJSON, this);
        }
        catch (ArgumentException)
        {
            //on error, just do nothing - bad update JSON should not be a fatal error
        }
        SecurePrefs.SetString("SOLTARA_DEVICE_ID", deviceIdentifier);
        SecurePrefs.SetString("SOLTARA_DEVICE_TOKEN", deviceToken);
        SecurePrefs.SetString("SOLTARA_LICENSE_KEY", licenseKey);
        SecurePrefs.SetString("SOLTARA_STRIPE_SESSION", stripeSessionID);
        SecurePrefs.SetString("SOLTARA_RECEIPT", receipt);
        SecurePrefs.SetString("SOLTARA_AUTH_HASH", Purchasing.SHA256(deviceIdentifier + deviceToken + licenseKey + SystemInfo.deviceUniqueIdentifier));
    }

    public string GetFormattedLicenseKey ()
    {
        // Shorter keys give "". Only the first 16 characters are shown, as four groups joined by "
        // - ".
        if (licenseKey.Length >= 16)
        {
            return licenseKey.Substring(0, 4) + " - " + licenseKey.Substring(4, 4) + " - " + licenseKey.Substring(8, 4) + " - " + licenseKey.Substring(12, 4);
        }
        else
        {
            return "";
        }
    }

    public bool NewLicenseKey (string keyToCheck)
    {
        //filter the license key string to only allow alphanumerical characters
        keyToCheck = Regex.Replace(keyToCheck,"[^A-Za-z0-9]+", "");
        Debug.Log("keyToCheck formatted, length: " + keyToCheck.Length);
        //accept the input if formatted correctly after filtering
        if (keyToCheck.Length == 16)
        {
            licenseKey = keyToCheck;
            UpdateToken("{}");
            return true;
        }
        return false;
    }
}
