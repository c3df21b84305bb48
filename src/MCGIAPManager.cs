/*
 * Handles buying and activating the full version, either through Unity IAP store purchases or a
 * web checkout on a remote store server, and keeps a saved license token in step with that server.
 * All server calls share one static async operation: each request method refuses to start while it
 * is set, and each response handler reads its result from it and clears it with KillWebRequest.
 * Construction loads and validates the token. A store purchase runs ProcessPurchase,
 * ValidateReceiptRequest, ValidateReceiptResponse, then RequestToken. A web checkout runs
 * RequestStripeSession, the browser, VerifyStripeSession, then RequestToken. Results reach the
 * game through Purchasing flags and GameUI.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using UnityEngine.Networking;
using System.Security.Cryptography.X509Certificates;
using System;
using System.Text;



public class MCGIAPManager : IStoreListener
{

	/// <summary>
	/// Set only by OnInitialized, so it stays null on the "MCGS" path, where Unity IAP is never
	/// initialized.
	/// </summary>
	private IStoreController unityStoreController;
	private IExtensionProvider unityStoreExtensions;
	/// <summary>
	/// The product whose receipt ValidateReceiptRequest sends and that ValidateReceiptResponse
	/// confirms. It is set by ProcessPurchase, or by OnPurchaseFailed for a duplicate transaction.
	/// </summary>
	private Product workingProduct;

	/// <summary>
	/// Both IDs are fixed into the endpoint strings below when the class loads, so changing them
	/// here changes every store URL.
	/// </summary>
	private static string MCGS_API_PRODUCT_ID = "1";
	private static string MCGS_API_STORE_ID = "5";

    /// <summary>
    /// The device's license token. Every response handler writes server results into it and
    /// persists them with UpdateToken.
    /// </summary>
    public TokenObject currentToken;
    private string stripeSessionID;

    





	/// <summary>
	/// Chooses the purchase flow. The constructor and InitiatePurchase switch on it: "MCGS" uses
	/// the web checkout, "UnityIAP" uses the platform store, and "Steam" or any other value makes
	/// InitiatePurchase do nothing.
	/// </summary>
	private static string purchasePath = "MCGS";



	/// <summary>
	/// When true, activation messages show the license key or point the player to the Options menu
	/// to enter it. When false, they give a generic message instead.
	/// </summary>
	public static bool showLicense = true;

	public static readonly string MCGS_SERVER_ROOT_URL = "https://store.nimbusinteractive.example/";
	public static readonly string MCGS_API_ROOT_URL = MCGS_SERVER_ROOT_URL + "api/";

	/// <summary>
	/// The leading slash is appended after MCGS_API_ROOT_URL, which already ends in a slash. The
	/// session and verification paths below are joined the same way.
	/// </summary>
	private static readonly string MCGS_API_ENDPOINT_STRIPE_REQUEST_SESSION = "/stripeCheckouts/?productID=" + MCGS_API_PRODUCT_ID;
    /// <summary>
    /// Relative to MCGS_SERVER_ROOT_URL, not the API root. RequestStripeSessionResponse appends the
    /// session ID after "s=".
    /// </summary>
    private static readonly string MCGS_STRIPE_PURCHASE_PAGE = "buy/index.html?s=";
    private static readonly string MCGS_API_ENDPOINT_STRIPE_VALIDATE_RECEIPT = "/stripeCheckouts/licenseKeys/?stripeCheckoutID=";



    private static readonly string MCGS_API_ENDPOINT_VALIDATE_RECEIPT = "stores/" + MCGS_API_STORE_ID + "/products/" + MCGS_API_PRODUCT_ID + "/purchases";
	private static readonly string MCGS_API_ENDPOINT_GET_PRICE = "stores/" + MCGS_API_STORE_ID + "/products/" + MCGS_API_PRODUCT_ID + "/";
	private static readonly string MCGS_API_ENDPOINT_VALIDATE_TOKEN = "authorizations";



	/// <summary>
	/// The single in-flight request, static and so shared by every instance. Non-null means busy:
	/// every request method returns false until KillWebRequest resets it.
	/// </summary>
	private static UnityWebRequestAsyncOperation webRequestOperation;


	/// <summary>
	/// Meant for an app-pause hook. It aborts a request that has not finished but, unlike
	/// KillWebRequest, leaves the field set.
	/// </summary>
	public static void KillWebRequestOnAppPause()
	{
		Debug.Log("...kill MCGIAP web request?");

		if (webRequestOperation != null && webRequestOperation.isDone == false)
		{
			Debug.Log("YES, KILL MCGIAP WEB REQUEST!");

			webRequestOperation.webRequest.Abort();
		}
	}


	/// <summary>
	/// Loads the saved token and starts token validation before any store setup, so the first
	/// server call is always ValidateToken. On the "MCGS" path no store needs initializing and all
	/// three readiness flags are set at once. Otherwise Unity IAP is initialized with one
	/// non-consumable product that has a platform-specific ID per store. OnInitialized or
	/// OnInitializeFailed reports back later.
	/// </summary>
	public MCGIAPManager()
	{
		currentToken = new TokenObject();
		currentToken.LoadToken();

		ValidateToken();

		if (purchasePath == "MCGS")
		{
			Purchasing.unityIapReady = true;
			Purchasing.quarenexStoreReady = true;
			Purchasing.purchasingReady = true;
		} else {
			var module = StandardPurchasingModule.Instance();
			var builder = ConfigurationBuilder.Instance(module);

			builder.AddProduct("jardinainsFullVersion", ProductType.NonConsumable, new IDs {
				{ "jardinainsFullVersion_iOS", AppleAppStore.Name },
				{ "jardinainsFullVersion_macOS", MacAppStore.Name },
				{ "jardinainsfullversion_googleplay", GooglePlay.Name },
				{ "jardinainsFullVersion_Windows", WinRT.Name }
			});
			UnityPurchasing.Initialize(this, builder);
		}
	}






	/// <summary>
	/// Unity IAP callback. Overall readiness needs both Unity IAP and the remote store, so
	/// purchasingReady follows quarenexStoreReady here, just as StoreAvailable checks unityIapReady
	/// from the other side.
	/// </summary>
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		unityStoreController = controller;
		unityStoreExtensions = extensions;

        Purchasing.unityIapReady = true;
        if (Purchasing.quarenexStoreReady) {
            Purchasing.purchasingReady = true;
        } else {
            Purchasing.purchasingReady = false;
        }

		// Copies a product receipt into the token only while no license key is held, so a later
		// receipt can be validated. With several products each pass overwrites the previous one,
		// so the last product's receipt remains.
		foreach (UnityEngine.Purchasing.Product product in controller.products.all)
		{
			if (currentToken.licenseKey == "")
			{
				currentToken.receipt = product.receipt;
                currentToken.UpdateToken();
            }
		}
	}


	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log("IAP Manager Initialize FAILED. Reason: " + error);
	}





	/// <summary>
	/// Entry point for a buy action. On "UnityIAP" the store later calls ProcessPurchase or
	/// OnPurchaseFailed. On "MCGS" the server checkout flow starts instead.
	/// </summary>
	public void InitiatePurchase()
	{
		Debug.Log("MCGIAPManager Initiate Purchase called. Purchase path: " + purchasePath);

		switch (purchasePath)
		{
			case "UnityIAP":
				unityStoreController.InitiatePurchase("jardinainsFullVersion");
    			break;
			case "MCGS":
				RequestStripeSession();
		    	break;
			case "Steam": default:
			    break;
		}

	}


	/// <summary>
	/// Saves the receipt to the token before validation so it is kept even if the server call
	/// fails. Returning Pending leaves the transaction open with Unity IAP until
	/// ValidateReceiptResponse calls ConfirmPendingPurchase after a 200 reply.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
        Debug.Log("purchase PENDING!");

		workingProduct = e.purchasedProduct;

		currentToken.receipt = workingProduct.receipt;
        currentToken.UpdateToken();
        

        Debug.Log("MCGIAPManager.ProcessPurchase called.");

		ValidateReceiptRequest();

		return PurchaseProcessingResult.Pending;
	}


	/// <summary>
	/// Clears any in-flight request first so ValidateReceiptRequest is not refused by the busy
	/// check.
	/// </summary>
	public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
	{
		Debug.Log("UnityIAP purchase FAILED: " + p.ToString());

		KillWebRequest();

		// Compares the enum's name as text. A duplicate transaction means the store already holds
		// a purchase, so its receipt is sent for validation like a new purchase instead of being
		// reported as a failure.
		if (p.ToString() == "DuplicateTransaction")
		{
			workingProduct = i;

			currentToken.receipt = workingProduct.receipt;
            currentToken.UpdateToken();


            Debug.Log("MCGIAPManager.OnPurchaseFailed: DuplicateTransaction special case!");
			Debug.Log("receipt = " + workingProduct.receipt);

			ValidateReceiptRequest();
		
		} else {

			Purchasing.PurchaseFailed(p.ToString());
		}
	}



	/// <summary>
	/// Aborts the current request if there is one and always clears the field, so the next request
	/// method can start. Response handlers call it before starting a follow-up request such as
	/// RequestToken or CheckStoreAvailability.
	/// </summary>
	public void KillWebRequest()
	{
		if (webRequestOperation != null)
		{
			webRequestOperation.webRequest.Abort();
		}
		webRequestOperation = null;
	}


	public void RestorePurchases()
	{
	}




	/// <summary>
	/// Does nothing without a GameUI or when "purchasingMenu" is not in the breadcrumb trail.
	/// Otherwise it drops the trail up to and including that menu, then switches to "back"
	/// (alsoGoBack true) or redraws "current".
	/// </summary>
	public void DismissPurchasingScreenIfPresent(bool alsoGoBack)
	{
		if (GameUI.singleton == null)
		{
			return;
		}


		if (!GameUI.singleton.BreadcrumbsContain("purchasingMenu"))
		{
			// we are not in the purchasing menus. Do nothing.
			return;
		}
		Debug.Log("Eating breadcrumbs...");


		GameUI.singleton.EatBreadcrumbsIncluding("purchasingMenu");


		if (alsoGoBack)
		{
            Debug.Log("DismissPurchasingScreenIfPresent: go back.");
			GameUI.singleton.SwitchToMenu("back");
		} else {
            Debug.Log("DismissPurchasingScreenIfPresent: stay at current.");

            GameUI.singleton.SwitchToMenu("current");
		}

	}





	/// <summary>
	/// Sends workingProduct's receipt to the purchases endpoint as a PUT. The body is a JSON object
	/// with the escaped receipt and an empty email, labelled "text/plain". Returns false without
	/// sending when another request is active. The reply goes to ValidateReceiptResponse.
	/// </summary>
	public bool ValidateReceiptRequest()
	{
		if (webRequestOperation != null)
		{
			return false;
		}

		byte[] dataToSend = System.Text.Encoding.UTF8.GetBytes("Hello, This is a test");

		string temp = "{\"receipt\":\"" + Utility.cleanForJSON(workingProduct.receipt) + "\",\"email\":\"\"}";
		dataToSend = Encoding.UTF8.GetBytes(temp);

		Debug.Log("receipt before cleaning: " + workingProduct.receipt);
		Debug.Log("receipt after cleaning:  " + temp);


		UnityWebRequest request = new UnityWebRequest();
		request.url = MCGS_API_ROOT_URL + MCGS_API_ENDPOINT_VALIDATE_RECEIPT;

		Debug.Log("API URL for purchase: " + request.url);

		request.method = UnityWebRequest.kHttpVerbPUT;
		request.uploadHandler = new UploadHandlerRaw(dataToSend);
		request.downloadHandler = new DownloadHandlerBuffer();
		request.SetRequestHeader("Content-Type", "text/plain");

		webRequestOperation = request.SendWebRequest();
		webRequestOperation.completed += ValidateReceiptResponse;

		return true;
	}


	/// <summary>
	/// Reads the result from webRequestOperation rather than from serverResponse. Code 0 means no
	/// HTTP reply arrived at all, so it reports the store as unavailable and re-checks
	/// availability. Any other non-200 code is a server rejection whose message is shown to the
	/// player.
	/// </summary>
	public void ValidateReceiptResponse(AsyncOperation serverResponse)
	{
		if (webRequestOperation.webRequest.responseCode == 200)
		{
			StoreAvailable();

			string jsonString;

			try
			{
				jsonString = webRequestOperation.webRequest.downloadHandler.text;
				// Drops the first and last characters of the body, e.g. "[{...}]" becomes "{...}".
				// If the body is too short for that, the catch falls back to the raw text.
				jsonString = webRequestOperation.webRequest.downloadHandler.text.Substring(1, webRequestOperation.webRequest.downloadHandler.text.Length - 2);
				Debug.Log("Receipt validation HTTP request success:" + jsonString); 

			} catch (System.Exception)
			{
				jsonString = webRequestOperation.webRequest.downloadHandler.text;
			}

			LicenseKeyResponse keyResponse = new LicenseKeyResponse();
			try {
				// Malformed JSON is ignored, leaving keyResponse with its default fields. The key
				// saved below then comes from those defaults.
				JsonUtility.FromJsonOverwrite(jsonString, keyResponse);
			} catch (System.ArgumentException)
			{
            }

			Debug.Log("license key: " + (string.IsNullOrEmpty(keyResponse.licenseKey) ? "(none)" : "(received)"));

			currentToken.licenseKey = keyResponse.licenseKey;
			currentToken.UpdateToken();



			// confirm purchase online
			unityStoreController.ConfirmPendingPurchase(workingProduct);

			// The request must be cleared before RequestToken, or its busy check would refuse to
			// run. RequestToken then registers the device under the new license key.
			KillWebRequest();
			RequestToken(Purchasing.purchasingMenuToEatOnSuccess);


		} else if (webRequestOperation.webRequest.responseCode == 0)
		{
			Debug.Log("Receipt validation HTTP CONNECT FAIL (code " + webRequestOperation.webRequest.responseCode + ")");

			Purchasing.PurchaseFailed("Sorry, but the Nimbus Interactive Store is currently unavailable. Please wait a few moments and try again.");
			KillWebRequest();

			CheckStoreAvailability();


		} else {
			Debug.Log("Receipt validation HTTP request FAIL (code " + webRequestOperation.webRequest.responseCode + "):" + webRequestOperation.webRequest.downloadHandler.text);

            string returnedError = "";

            // Extracts a message the server wraps in "###" markers. For example, "x###Card
            // declined###y" becomes "###Card declined###y", then "###Card declined", then "Card
            // declined". With only one marker, LastIndexOf finds the start and the result is
            // empty, so Substring(3) throws and the catch uses the whole body.
            if (webRequestOperation.webRequest.downloadHandler.text.IndexOf("###") >= 0)
			{
				try
				{
                    returnedError = webRequestOperation.webRequest.downloadHandler.text.Substring(webRequestOperation.webRequest.downloadHandler.text.IndexOf("###"));
                    returnedError = returnedError.Substring(0, returnedError.LastIndexOf("###"));
                    returnedError = returnedError.Substring(3);

				} catch (System.Exception)
				{
                    returnedError = webRequestOperation.webRequest.downloadHandler.text;
				}
			}

            if (returnedError != "")
            {
                Purchasing.PurchaseFailed(returnedError);
            } else {
                Purchasing.PurchaseFailed(webRequestOperation.webRequest.downloadHandler.text);
            }

			KillWebRequest();
		}
	}


    /// <summary>
    /// Fetches the product record from the store with a 30-second timeout. It serves as both a
    /// price lookup and a reachability check, and is refused while another request is active.
    /// </summary>
    public bool CheckStoreAvailability()
    {
        if (webRequestOperation != null)
        {
            return false;
        }

        UnityWebRequest request = new UnityWebRequest();
        request.url = MCGS_API_ROOT_URL + MCGS_API_ENDPOINT_GET_PRICE;
        request.method = UnityWebRequest.kHttpVerbGET;
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "text/plain");
		request.timeout = 30;

		webRequestOperation = request.SendWebRequest();
        webRequestOperation.completed += StoreAvailabilityResponse;

        return true;
    }


    /// <summary>
    /// On 200 the price is taken as text rather than through JSON parsing. Any failure clears both
    /// store readiness flags, so purchasing is shown as unavailable.
    /// </summary>
    public void StoreAvailabilityResponse(AsyncOperation serverResponse)
	{
		if (webRequestOperation.webRequest.responseCode == 200)
		{
			string jsonString;

            jsonString = webRequestOperation.webRequest.downloadHandler.text;
            // Jumps past the 10-character pattern "price": " (quote, price, quote, colon, space,
            // quote) and cuts at the next quote. The value is read as a whole number of cents:
            // "1999" becomes "19.99".
            jsonString = webRequestOperation.webRequest.downloadHandler.text.Substring(webRequestOperation.webRequest.downloadHandler.text.IndexOf("\"price\": \"") + 10);
            jsonString = jsonString.Substring(0, jsonString.IndexOf("\""));
            jsonString = (jsonString.Substring(0, jsonString.Length - 2) + "." + jsonString.Substring(jsonString.Length - 2));
            Purchasing.priceString = jsonString;

            StoreAvailable();

		} else if (webRequestOperation.webRequest.responseCode == 0)
		{
			Debug.Log("Store availability HTTP CONNECT FAIL (code " + webRequestOperation.webRequest.responseCode + ")");
			Purchasing.quarenexStoreReady = false;
            Purchasing.purchasingReady = false;
		} else {
			Debug.Log("Store availability HTTP request FAIL (code " + webRequestOperation.webRequest.responseCode + "):" + webRequestOperation.webRequest.downloadHandler.text);

			Purchasing.quarenexStoreReady = false;
            Purchasing.purchasingReady = false;
        }
		KillWebRequest();
	}


    /// <summary>
    /// Called on every 200 reply because any successful answer proves the store is reachable. On
    /// the "MCGS" path Unity IAP is not needed, so its flag is forced true, which makes
    /// purchasingReady true too.
    /// </summary>
    private void StoreAvailable()
    {
        Purchasing.quarenexStoreReady = true;

        if (purchasePath == "MCGS")
        {
            Purchasing.unityIapReady = true;
        }

        if (Purchasing.unityIapReady)
        {
            Purchasing.purchasingReady = true;
        } else {
            Purchasing.purchasingReady = false;
        }
    }

    /// <summary>
    /// Checks the saved device identifier, device key and license key with the server. They are
    /// sent as URL query parameters on a GET. The JSON string built below is not attached to the
    /// request. Refused while another request is active, including when the constructor calls it.
    /// </summary>
    public bool ValidateToken()
	{
		if (webRequestOperation != null)
		{
			return false;
		}

		byte[] dataToSend = System.Text.Encoding.UTF8.GetBytes("Hello, This is a test");


		string temp = "{\"deviceIdentifier\":\"" + Utility.cleanForJSON(currentToken.deviceIdentifier) + "\",\"deviceKey\":\"" + Utility.cleanForJSON(currentToken.deviceToken) + "\",\"licenseKey\":\"" + Utility.cleanForJSON(currentToken.licenseKey) + "\"}";
		dataToSend = Encoding.UTF8.GetBytes(temp);


		UnityWebRequest request = new UnityWebRequest();
		request.url = MCGS_API_ROOT_URL + MCGS_API_ENDPOINT_VALIDATE_TOKEN + "?deviceIdentifier=" + Utility.cleanForJSON(currentToken.deviceIdentifier) + "&deviceKey=" + Utility.cleanForJSON(currentToken.deviceToken) + "&licenseKey=" + Utility.cleanForJSON(currentToken.licenseKey);
		request.method = UnityWebRequest.kHttpVerbGET;
		request.downloadHandler = new DownloadHandlerBuffer();
		request.SetRequestHeader("Content-Type", "text/plain");

		webRequestOperation = request.SendWebRequest();
		webRequestOperation.completed += ValidateTokenResponse;

		return true;
	}


	/// <summary>
	/// On 200, an empty device token from the server marks the game as the free version; otherwise
	/// the new token is stored. Network or server failures leave isFreeVersion unchanged and close
	/// any purchasing screen.
	/// </summary>
	public void ValidateTokenResponse(AsyncOperation serverResponse)
	{
		if (webRequestOperation.webRequest.responseCode == 200)
		{
			StoreAvailable();

			TokenObject tempToken = new TokenObject();

			try {
				// Strips the outer characters as in ValidateReceiptResponse. On malformed JSON it
				// clears the request, reloads the saved token and returns early, skipping the
				// free-version availability check below.
				JsonUtility.FromJsonOverwrite(webRequestOperation.webRequest.downloadHandler.text.Substring(1, webRequestOperation.webRequest.downloadHandler.text.Length - 2), tempToken);
			} catch (System.ArgumentException)
			{
				KillWebRequest();

				currentToken.LoadToken();

				return;
			}

			if (tempToken.deviceToken == "")
			{
				Purchasing.isFreeVersion = true;

			} else {
				Purchasing.isFreeVersion = false;

				currentToken.deviceToken = tempToken.deviceToken;
				
				currentToken.UpdateToken();
			}
		} else if (webRequestOperation.webRequest.responseCode == 0)
		{
			DismissPurchasingScreenIfPresent(true);
			Debug.Log("Token validation HTTP CONNECT FAIL (code " + webRequestOperation.webRequest.responseCode + ")");
		} else {
			DismissPurchasingScreenIfPresent(true);
			Debug.Log("Token validation HTTP request FAIL (code " + webRequestOperation.webRequest.responseCode + "):" + webRequestOperation.webRequest.downloadHandler.text);
		}


		// Reloads the token on every path that reaches here. In the success case this comes right
		// after UpdateToken.
		currentToken.LoadToken();


		KillWebRequest();


		// Only free-version players need the store, so only then are price and availability
		// fetched. The request was cleared just above, so this call is not refused.
		if (Purchasing.isFreeVersion)
		{
			CheckStoreAvailability();
		}
	}




	public bool RequestToken()
	{
		return RequestToken("");
	}



	/// <summary>
	/// Keeps the menu to close across the gap between RequestToken and its async response.
	/// RequestTokenResponse clears it once it has been used.
	/// </summary>
	private string eatPastMenuOnTokenRequestSuccess = "";

	/// <summary>
	/// Asks the server, with a PUT of the current license key, to register this device. An empty
	/// eatPastMenuOnSuccess means no menus are closed and no success message is shown. Returns
	/// false without changing the stored menu name if a request is already active.
	/// </summary>
	public bool RequestToken(string eatPastMenuOnSuccess)
	{
		if (webRequestOperation != null)
		{
			return false;
		}

		Debug.Log("RequestToken called. eatPastMenuOnSuccess = [" + eatPastMenuOnSuccess + "]");
		eatPastMenuOnTokenRequestSuccess = eatPastMenuOnSuccess;


		byte[] dataToSend = System.Text.Encoding.UTF8.GetBytes("Hello, This is a test");


		string temp = "{\"licenseKey\":\"" + Utility.cleanForJSON(currentToken.licenseKey) + "\"}";
		dataToSend = Encoding.UTF8.GetBytes(temp);


		UnityWebRequest request = new UnityWebRequest();
		request.url = MCGS_API_ROOT_URL + MCGS_API_ENDPOINT_VALIDATE_TOKEN;
		request.method = UnityWebRequest.kHttpVerbPUT;
		request.uploadHandler = new UploadHandlerRaw(dataToSend);
		request.downloadHandler = new DownloadHandlerBuffer();
		request.SetRequestHeader("Content-Type", "text/plain");

		webRequestOperation = request.SendWebRequest();
		webRequestOperation.completed += RequestTokenResponse;

		return true;
	}


	/// <summary>
	/// A 200 reply with an empty device token counts as a failed registration, and the game stays
	/// free. A non-empty token unlocks the full version, and both the token and the device
	/// identifier are saved.
	/// </summary>
	public void RequestTokenResponse(AsyncOperation serverResponse)
	{
		if (webRequestOperation.webRequest.responseCode == 200)
		{
            StoreAvailable();

            TokenObject tempToken = new TokenObject();

			Debug.Log("Token request HTTP request success:" + webRequestOperation.webRequest.downloadHandler.text.Substring(1, webRequestOperation.webRequest.downloadHandler.text.Length - 2)); 

			try {
				// A JSON error is only logged. tempToken then keeps its freshly constructed
				// values, so the empty-token check below decides the outcome.
				JsonUtility.FromJsonOverwrite(webRequestOperation.webRequest.downloadHandler.text.Substring(1, webRequestOperation.webRequest.downloadHandler.text.Length - 2), tempToken);
			} catch (System.ArgumentException)
			{
				Debug.Log("JSON ERROR: " + webRequestOperation.webRequest.downloadHandler.text.Substring(1, webRequestOperation.webRequest.downloadHandler.text.Length - 2));
			}

			Debug.Log("token from server: " + (string.IsNullOrEmpty(tempToken.deviceToken) ? "(none)" : "(received)") + ", " + tempToken.deviceIdentifier + ", " + (string.IsNullOrEmpty(tempToken.licenseKey) ? "(none)" : "(received)"));
		
			if (tempToken.deviceToken == "")
			{
				DismissPurchasingScreenIfPresent(false);
				GameUI.singleton.ShowModalMessage("Authorization Failed", "This device failed to register properly. Please check your license settings in the Options menu.");

				Purchasing.isFreeVersion = true;

			} else {
				Purchasing.isFreeVersion = false;

				currentToken.deviceToken = tempToken.deviceToken;
				currentToken.deviceIdentifier = tempToken.deviceIdentifier;

				Debug.Log("Token is good!");


				// Only flows started by a purchase pass a menu name. A plain RequestToken() call
				// saves the token silently.
				if (eatPastMenuOnTokenRequestSuccess != "")
				{
					Debug.Log("Eating past [" + eatPastMenuOnTokenRequestSuccess + "]");

					GameUI.singleton.EatBreadcrumbsIncluding(eatPastMenuOnTokenRequestSuccess);
					DismissPurchasingScreenIfPresent(false);

					if (showLicense)
					{
						GameUI.singleton.ShowModalMessage("Purchase Successful!", Settings.GetTranslation("You have successfully activated Jardinains on this device! Your license key is:") + "\n\n" + currentToken.GetFormattedLicenseKey(), "");

					} else {
						GameUI.singleton.ShowModalMessage("Purchase Successful!", "", "");

					}
					eatPastMenuOnTokenRequestSuccess = "";

					// A missing key reads as 100. Any count below 1000 is reset to 1, and counts
					// of 1000 or more are left alone.
					if (SecurePrefs.GetInt("storePromptCount", 100) < 1000)
					{
						SecurePrefs.SetInt("storePromptCount", 1);
					}
				}		
			}
			// Runs for both outcomes of a 200 reply, so the free-version result and the new device
			// token are each saved.
			currentToken.UpdateToken();


		} else if (webRequestOperation.webRequest.responseCode == 0)
		{
			DismissPurchasingScreenIfPresent(true);
			Debug.Log("Token request HTTP CONNECT FAIL (code " + webRequestOperation.webRequest.responseCode + ")");
		} else {
			DismissPurchasingScreenIfPresent(true);
			Debug.Log("Token request HTTP request FAIL (code " + webRequestOperation.webRequest.responseCode + "):" + webRequestOperation.webRequest.downloadHandler.text);
		}

		KillWebRequest();
    }



    /// <summary>
    /// First step of the web checkout: asks the server for a checkout session for the fixed
    /// product. The reply goes to RequestStripeSessionResponse.
    /// </summary>
    public bool RequestStripeSession()
    {
        if (webRequestOperation != null)
        {
            Debug.Log("Cannot begin new session: web request still active " + webRequestOperation.webRequest.url);
            return false;
        }

        UnityWebRequest request = new UnityWebRequest();
        request.url = MCGS_API_ROOT_URL + MCGS_API_ENDPOINT_STRIPE_REQUEST_SESSION;
        request.method = UnityWebRequest.kHttpVerbGET;
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "text/plain");

        webRequestOperation = request.SendWebRequest();
        webRequestOperation.completed += RequestStripeSessionResponse;

        return true;
    }


    /// <summary>
    /// Every failure (empty session ID, no connection, or an error code) closes the purchasing
    /// screen and shows the same "Store Unavailable" message.
    /// </summary>
    public void RequestStripeSessionResponse(AsyncOperation serverResponse)
    {
        if (webRequestOperation.webRequest.responseCode == 200)
        {
            StoreAvailable();

            TokenObject tempToken = new TokenObject();

            Debug.Log("Stripe token request HTTP request success:" + webRequestOperation.webRequest.downloadHandler.text.Substring(1, webRequestOperation.webRequest.downloadHandler.text.Length - 2));

            try
            {
                JsonUtility.FromJsonOverwrite(webRequestOperation.webRequest.downloadHandler.text.Substring(1, webRequestOperation.webRequest.downloadHandler.text.Length - 2), tempToken);
            }
            catch (System.ArgumentException)
            {
            }

            Debug.Log("new token (RequestStripeSessionResponse): " + (string.IsNullOrEmpty(tempToken.deviceToken) ? "(none)" : "(received)") + ", " + tempToken.deviceIdentifier + ", " + (string.IsNullOrEmpty(tempToken.licenseKey) ? "(none)" : "(received)"));

            if (tempToken.stripeSessionID == "")
            {
                DismissPurchasingScreenIfPresent(false);
                GameUI.singleton.ShowModalMessage("Store Unavailable", "The Nimbus Interactive Store is currently unavailable. Please try again later.");

                KillWebRequest();
            }
            else
            {
                // The session ID must be saved to the token here, because VerifyStripeSession
                // later builds its URL from currentToken.stripeSessionID.
                currentToken.stripeSessionID = tempToken.stripeSessionID;
                currentToken.UpdateToken();

                KillWebRequest();

                // The request is cleared before this modal, whose action "verifyStripeTransaction"
                // leads on to verification, so a new request can start. The checkout page then
                // opens in the system browser with the session ID in the query string.
                GameUI.singleton.ShowModalMessage("Purchasing", "Please proceed once you have finished buying the game. Thank you!", "verifyStripeTransaction");

                Application.OpenURL(MCGS_SERVER_ROOT_URL + MCGS_STRIPE_PURCHASE_PAGE + tempToken.stripeSessionID);


            }


        }
        else if (webRequestOperation.webRequest.responseCode == 0)
        {
            DismissPurchasingScreenIfPresent(false);
            GameUI.singleton.ShowModalMessage("Store Unavailable", "The Nimbus Interactive Store is currently unavailable. Please try again later.");
            Debug.Log("Stripe session request HTTP CONNECT FAIL (code " + webRequestOperation.webRequest.responseCode + ")");

            KillWebRequest();

        }
        else
        {
            DismissPurchasingScreenIfPresent(false);
            GameUI.singleton.ShowModalMessage("Store Unavailable", "The Nimbus Interactive Store is currently unavailable. Please try again later.");
            Debug.Log("Stripe session request HTTP request FAIL (code " + webRequestOperation.webRequest.responseCode + "):" + webRequestOperation.webRequest.downloadHandler.text);

            KillWebRequest();

        }
    }



    /// <summary>
    /// Asks the server for the license key issued for the saved checkout session. It is meant to
    /// run after the player returns from the browser, and is refused while another request is
    /// active.
    /// </summary>
    public bool VerifyStripeSession()
    {
        if (webRequestOperation != null)
        {
            return false;
        }

        UnityWebRequest request = new UnityWebRequest();
        request.url = MCGS_API_ROOT_URL + MCGS_API_ENDPOINT_STRIPE_VALIDATE_RECEIPT + currentToken.stripeSessionID;
        request.method = UnityWebRequest.kHttpVerbGET;
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "text/plain");

        Debug.Log("opening verification url: " + request.url);

        webRequestOperation = request.SendWebRequest();
        webRequestOperation.completed += VerifyStripeSessionResponse;

        return true;
    }


    /// <summary>
    /// A 200 reply without a license key means activation failed. The buy menus are closed and the
    /// player is told to enter the key by hand, or given a generic error when showLicense is false.
    /// </summary>
    public void VerifyStripeSessionResponse(AsyncOperation serverResponse)
    {
        if (webRequestOperation.webRequest.responseCode == 200)
        {
            StoreAvailable();

            TokenObject tempToken = new TokenObject();

            Debug.Log("Stripe verification HTTP request success:" + webRequestOperation.webRequest.downloadHandler.text.Substring(1, webRequestOperation.webRequest.downloadHandler.text.Length - 2));

            try
            {
                JsonUtility.FromJsonOverwrite(webRequestOperation.webRequest.downloadHandler.text.Substring(1, webRequestOperation.webRequest.downloadHandler.text.Length - 2), tempToken);
            }
            catch (System.ArgumentException)
            {
            }

            Debug.Log("new token (VerifyStripeSessionResponse): " + (string.IsNullOrEmpty(tempToken.deviceToken) ? "(none)" : "(received)") + ", " + tempToken.deviceIdentifier + ", " + (string.IsNullOrEmpty(tempToken.licenseKey) ? "(none)" : "(received)"));

            if (tempToken.licenseKey == "")
            {
                GameUI.singleton.EatBreadcrumbsIncluding("buyFullVersionMenu");
                DismissPurchasingScreenIfPresent(false);

                if (showLicense)
                {
                    GameUI.singleton.ShowModalMessage("Could Not Activate", "We could not automatically activate the full version of your game. Please enter your license key in the \"Options\" menu.");

                } else {
                    GameUI.singleton.ShowModalMessage("Could Not Activate", "An error occured while verifying your license with the Nimbus Interactive server. Please quit and restart the game or visit https://store.nimbusinteractive.example for support.");

                }

                KillWebRequest();
            }
            else
            {
                // The key is saved before RequestToken so that RequestToken sends it in its body.
                // The request is cleared first because RequestToken would otherwise be refused.
                currentToken.licenseKey = tempToken.licenseKey;
                currentToken.UpdateToken();

                KillWebRequest();
                RequestToken(Purchasing.purchasingMenuToEatOnSuccess);
            }


        }
        else if (webRequestOperation.webRequest.responseCode == 0)
        {
            // Connection and server failures show the same message as an empty license key. Unlike
            // that branch, they do not close "buyFullVersionMenu".
            DismissPurchasingScreenIfPresent(false);

            if (showLicense)
            {
                GameUI.singleton.ShowModalMessage("Could Not Activate", "We could not automatically activate the full version of your game. Please enter your license key in the \"Options\" menu.");

            } else {
                GameUI.singleton.ShowModalMessage("Could Not Activate", "An error occured while verifying your license with the Nimbus Interactive server. Please quit and restart the game or visit https://store.nimbusinteractive.example for support.");

            }
            Debug.Log("Stripe verification request HTTP CONNECT FAIL (code " + webRequestOperation.webRequest.responseCode + ")");

            KillWebRequest();

        }
        else
        {
            DismissPurchasingScreenIfPresent(false);

            if (showLicense)
            {
                GameUI.singleton.ShowModalMessage("Could Not Activate", "We could not automatically activate the full version of your game. Please enter your license key in the \"Options\" menu.");

            } else {
                GameUI.singleton.ShowModalMessage("Could Not Activate", "An error occured while verifying your license with the Nimbus Interactive server. Please quit and restart the game or visit https://store.nimbusinteractive.example for support.");

            }
            Debug.Log("Stripe verification request HTTP request FAIL (code " + webRequestOperation.webRequest.responseCode + "):" + webRequestOperation.webRequest.downloadHandler.text);

            KillWebRequest();

        }
    }


}
