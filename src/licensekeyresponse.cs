/*
 * Holds a license reply's result, message and key; GetFormattedLicenseKey splits the key's first
 * sixteen characters into four dash-separated groups.
 */
using System;
using System.Security.Cryptography;
[Serializable]
public class LicenseKeyResponse
{
    public string result = "";
    public string message = "";
    public string licenseKey = "";
    public string GetFormattedLicenseKey()
    {
        return licenseKey.Substring(0, 4) + " - " + licenseKey.Substring(4, 4) + " - " + licenseKey.Substring(8, 4) + " - " + licenseKey.Substring(12, 4);
    }
}
