using UnityEngine;
using System;

using Aether;

/// <summary>
/// Scene bootstrap: copies inspector keys to statics, starts the SDK, then authenticates and
/// retries with a growing delay on failure.
/// </summary>
public class AetherSDKIntegration : MonoBehaviour
{
    [SerializeField()] public string PRODUCTION_URL    = "https://api.service.example/";
    [SerializeField()] public string DEVELOPMENT_URL   = "https://dev.service.example/";
    [SerializeField()] public bool isProduction       = true;
    [SerializeField()] public string[] AUTHORIZED_SERVICES = new string[] { "mediation" };

    [SerializeField()] public string ANDROID_APIKEY            = String.Empty;
    [SerializeField()] public string ANDROID_SECRET            = String.Empty;
    [SerializeField()] public string IOS_APIKEY                = String.Empty;
    [SerializeField()] public string IOS_SECRET                = String.Empty;
    [SerializeField()] public string ANDROID_FLURRY_APIKEY     = String.Empty;
    [SerializeField()] public string IOS_FLURRY_APIKEY         = String.Empty;
    [SerializeField()] public string ANDROID_APPSFLYER_APIKEY  = String.Empty;
    [SerializeField()] public string IOS_APPSFLYER_APIKEY      = String.Empty;
    [SerializeField()] public string APPLE_APPSTORE_ID         = String.Empty;

    // internal static variables
    public static string S_ANDROID_FLURRY_APIKEY    = String.Empty;
    public static string S_IOS_FLURRY_APIKEY        = String.Empty;
    public static string S_ANDROID_APPSFLYER_APIKEY = String.Empty;
    public static string S_IOS_APPSFLYER_APIKEY     = String.Empty;
    public static string S_APPLE_APPSTORE_ID        = String.Empty;


    /// <summary>
    /// Seconds until the next retry. It doubles on each failure up to 6000 and resets to 5 after a
    /// success.
    /// </summary>
    private float retryTimeout = 1.0f;


	/// <summary>
	/// The static copies must be set before SDK.Start builds AnalyticsServiceImpl, which reads
	/// S_ANDROID_* in its constructor. Subscribing after Init still works because SDK.Start runs
	/// later.
	/// </summary>
	void Start () {

        // copy static, protected members for UBER ACCESS
        S_ANDROID_FLURRY_APIKEY     = ANDROID_FLURRY_APIKEY;
        S_IOS_FLURRY_APIKEY         = IOS_FLURRY_APIKEY;
        S_ANDROID_APPSFLYER_APIKEY  = ANDROID_APPSFLYER_APIKEY;
        S_IOS_APPSFLYER_APIKEY      = IOS_APPSFLYER_APIKEY;
        S_APPLE_APPSTORE_ID         = APPLE_APPSTORE_ID;
        

        // Kept across scene loads so the auth handlers and any pending retry stay alive.
        DontDestroyOnLoad(gameObject);

        SDK.Init();
        SDK.OnSDKInitialized += HandleOnInit;

	}


    void HandleOnInit()
    {
        // retrieve auth service
        AuthService authService = SDK.getService("auth") as AuthService;
        if (authService == null)
        {
            Debug.LogError("[AetherSDK][Error] Unable to retrieve authentication service.");
            return;
        }

        // The endpoint is set before Authenticate is called.
        if (isProduction)
        {
            authService.SetEndpoint(PRODUCTION_URL);
        }
        else
        {
            authService.SetEndpoint(DEVELOPMENT_URL);
        }

        // setup delegates for authentication routines
        authService.OnAuthenticated += HandleOnAuthenticated;
        authService.OnAuthenticationRenewed += HandleOnAuthenticationRenewed;
        authService.OnAuthenticationFailed += HandleOnAuthenticationFailed;

        // call for authenticate
        runAuthentication();
    }


    void Update () {
	
	}


    void runAuthentication()
    {
            Debug.Log("[AetherSDK] RunAuthentication @ " + DateTime.UtcNow.ToLongTimeString());
            AuthService authService = SDK.getService("auth") as AuthService;
            authService.Authenticate(ANDROID_APIKEY, ANDROID_SECRET, AUTHORIZED_SERVICES, null);
    }


    void HandleOnAuthenticated(object sender, AuthEventArgs args) {
        Debug.Log("[AetherSDK][Info] Authetnicated");
        retryTimeout = 5.0f;
    }

    void HandleOnAuthenticationRenewed(object sender, AuthEventArgs args) {
        Debug.Log("[AetherSDK][Info] Reauthenticated.");
        // A renewal counts as success and resets the retry delay.
        HandleOnAuthenticated(sender, args);
    }

    void HandleOnAuthenticationFailed(object sender, NetErrorEventArgs args) {
        Debug.Log("[AetherSDK][Warning] Authentication Failed.");
        if (IsInvoking()) CancelInvoke();
        // Invoke finds the method by name, so renaming runAuthentication stops retries. Cancelling
        // first leaves at most one pending retry. Starting from 1s, waits run 1, 2, 4, ..., 4096,
        // then stay at 6000 from the 14th failure.
        Invoke("runAuthentication", retryTimeout);
        retryTimeout = Math.Min(6000.0f, retryTimeout * 2.0f);
    }
}
