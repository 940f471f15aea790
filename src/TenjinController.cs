using UnityEngine;

public class TenjinController : Singleton<TenjinController>
{
	/// <summary>
	/// Static, so every TenjinController shares the SDK handle created at consent time.
	/// </summary>
	public static BaseTenjin instance = null;
	[SerializeField]
	private string APIKEY_IOS;
	[SerializeField]
	private string APIKEY_GOOGLE;
	private bool isSDKInitialized;

    void OnEnable()
    {
        GDPRConsentManager.OnGDPRVerified += OnGDPRVerifiedEvent;
    }

    void OnDisable()
    {
        GDPRConsentManager.OnGDPRVerified -= OnGDPRVerifiedEvent;
    }

    void OnGDPRVerifiedEvent(bool status)
    {
        // Default Tenjin SDK Init
        InitSDK(status);
    }

    void InitSDK(bool consentStatus)
    {
#if UNITY_IOS
        instance = Tenjin.getInstance(APIKEY_IOS);
#else
        instance = Tenjin.getInstance(APIKEY_GOOGLE);
#endif

        // Set GDPR Consent status
        if (consentStatus)
        {
            instance.OptIn();
        }
        else
        {
            instance.OptOut();
        }

        // Conect to Tenjin server
        instance.Connect();
        isSDKInitialized = true;
	}

	void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus) {
			// App is now not in focus. You may want to sync any Tenjin meta data such as custom user id before the app halts.
		} else if (isSDKInitialized) {
			// App is back in focus, after the consent answer.
			instance.Connect (); // Explicitly telling session data to update.
		}
	}

	public void CompletedIosPurchase(string ProductId, string CurrencyCode, int Quantity, double UnitPrice, string TransactionId, string Receipt) {
		// instance is null until the consent event has arrived, so a purchase reported before it
		// throws.
		instance.Transaction (ProductId, CurrencyCode, Quantity, UnitPrice, TransactionId, Receipt, null);
	}

	public void CompletedAndroidPurchase(string ProductId, string CurrencyCode, int Quantity, double UnitPrice, string Receipt, string Signature){
		instance.Transaction (ProductId, CurrencyCode, Quantity, UnitPrice, null, Receipt, Signature);
	}
}
