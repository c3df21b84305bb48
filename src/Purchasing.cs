/*
 * Holds the shared purchase state as static flags and price text. Purchase start and verification
 * go to one MCGIAPManager created in Initialize, which must run before BeginPurchase or
 * VerifyStripeTransaction. PurchaseFailed logs the message, dismisses the purchasing screen and
 * shows a modal when GameUI has a singleton. SHA256 also produces SecurePrefs' check line.
 */
using System.Text;
using UnityEngine;

// The game starts free; MCGIAPManager makes it paid, from a saved device token or a positive answer from the store server.
public static class Purchasing {
	public static bool isFreeVersion = true;
	public static bool purchasingModeAddedFeatures = true;
	public static bool purchasingModeLevelEnergy = true;
	public static bool purchasingReady = false;
	public static bool unityIapReady = false;
	public static bool quarenexStoreReady = false;
	public static string pricePrefix = "";
	public static string priceString = "";
	public static string priceSuffix = "";
	public static string purchasingMenuToEatOnSuccess = "purchasingMenu";
	public static MCGIAPManager workingIAPManager;

	public static void Initialize() {
		// Puts the state back to free and not ready before the new manager starts.
		isFreeVersion = true;
		purchasingReady = false;
		unityIapReady = false;
		quarenexStoreReady = false;
		priceString = "";
		workingIAPManager = new MCGIAPManager();
	}

	public static void BeginPurchase() {
		workingIAPManager.InitiatePurchase();
	}

	public static void VerifyStripeTransaction() {
		workingIAPManager.VerifyStripeSession();
	}

	public static void PurchaseFailed(string message) {
		Debug.Log("Purchase failed: " + message);
		workingIAPManager.DismissPurchasingScreenIfPresent(false);
		// The modal is skipped when no GameUI exists yet.
		if (GameUI.singleton != null) {
			GameUI.singleton.ShowModalMessage("Purchase Failed", message);
		}
	}

	// Lower-case hex SHA-256 of the UTF-8 text.
	public static string SHA256(string input) {
		using (System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create()) {
			// Null input hashes as the empty string.
			byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(input ?? ""));
			StringBuilder hex = new StringBuilder(hash.Length * 2);
			foreach (byte b in hash) {
				// Two digits per byte, so the result is always 64 characters.
				hex.Append(b.ToString("x2"));
			}
			return hex.ToString();
		}
	}
}
