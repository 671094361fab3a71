/*
 * Wraps the Facebook Unity SDK in one scene object that initializes the SDK, logs the player in
 * with read permissions and fetches profile pictures. Most entry points are static and reach the
 * shared instance through TwitchySingleton, so Awake must have run before any of them is called.
 * The instance keeps the current access token and a per-user cache of profile sprites. The token
 * is written by Awake, the init callback and Login, and read by GetFBSessionDetail and
 * GetPlayerProfilePicture. Graph API results come back through the caller's delegate, often after
 * the call has returned.
 */
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using Twitchy;

public class FacebookManager : TwitchySingleton<FacebookManager>
{
    /// <summary>
    /// Passed unchanged to FB.LogInWithReadPermissions, so the permission names are set in the
    /// inspector.
    /// </summary>
    [SerializeField]
    string[] loginPermissions;
    /// <summary>
    /// Stays null until Awake, the init callback or Login finds a token.
    /// </summary>
    private AccessToken accessToken;
    private static FacebookDelegate<IGraphResult> OnGetPictureCallback;
    /// <summary>
    /// Keyed by the exact string passed to GetProfilePicture, so "me" and the player's numeric ID
    /// are cached as separate entries.
    /// </summary>
    private Dictionary<string, Sprite> profilePictures = new Dictionary<string, Sprite>();


    /// <summary>
    /// Registers the singleton before calling FB.Init, so the static members used by OnInitCallback
    /// can reach the instance. If the SDK is already initialized, Init is skipped and any existing
    /// token is adopted directly.
    /// </summary>
    protected void Awake()
    {
        EstablishTwitchySingleton(this);
        SetLoginPermissions();
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
            if (FB.IsLoggedIn && AccessToken.CurrentAccessToken != null)
                accessToken = AccessToken.CurrentAccessToken;
        }
        else
        {
            FB.Init(OnInitCallback);
        }
    }

    void SetLoginPermissions()
    {
    }

    public static bool IsLoggedIn
    {
        get
        {
            return FB.IsLoggedIn;
        }
    }

    public static void Logout()
    {
        FB.LogOut();
    }

    /// <summary>
    /// Reports one of three result strings, "ERROR", "SUCCESSFUL" or "CANCELLED", with empty ID and
    /// token strings on anything but success.
    /// </summary>
    public static void Login(System.Action<string/*result*/, string/* userID */, string/*token*/> callbackWithUserIDAndAccessToken)
    {
        if (!FB.IsLoggedIn)
        {
            FB.LogInWithReadPermissions(TwitchySingleton<FacebookManager>.instance.loginPermissions, delegate (ILoginResult result)
            {
                if (result.Error != null)
                {
                    if (callbackWithUserIDAndAccessToken != null)
                        callbackWithUserIDAndAccessToken("ERROR", string.Empty, string.Empty);
                }
                else if (FB.IsLoggedIn)
                {
                    // The result has no error and FB reports a login, so the token is stored
                    // before the callback runs, which lets the callback call GetFBSessionDetail.
                    TwitchySingleton<FacebookManager>.instance.accessToken = result.AccessToken;
                    LoadCurrentUserData();
                    if (callbackWithUserIDAndAccessToken != null)
                        callbackWithUserIDAndAccessToken("SUCCESSFUL", TwitchySingleton<FacebookManager>.instance.accessToken.UserId, result.AccessToken.TokenString);
                }
                else
                {
                    // No error but still not logged in is treated as the user backing out of the
                    // dialog.
                    if (callbackWithUserIDAndAccessToken != null)
                        callbackWithUserIDAndAccessToken("CANCELLED", string.Empty, string.Empty);
                }
            });
        }
        else if (AccessToken.CurrentAccessToken != null)
        {
            // Already logged in with a current token: no dialog is shown and the callback runs
            // before Login returns.
            TwitchySingleton<FacebookManager>.instance.accessToken = AccessToken.CurrentAccessToken;
            TwitchyDebug.Log("FB.Login UserId=" + TwitchySingleton<FacebookManager>.instance.accessToken.UserId);
            if (callbackWithUserIDAndAccessToken != null)
                callbackWithUserIDAndAccessToken("SUCCESSFUL", TwitchySingleton<FacebookManager>.instance.accessToken.UserId, TwitchySingleton<FacebookManager>.instance.accessToken.TokenString);
        }
        else
        {
            // Logged in but with no current token: logs out and starts over through Login.
            FB.LogOut();
            Login(callbackWithUserIDAndAccessToken);
        }
    }

    /// <summary>
    /// Returns false with both outputs empty when not logged in. When logged in, it reads the
    /// instance token, so one of Awake, the init callback or Login must have stored it first.
    /// </summary>
    public static bool GetFBSessionDetail(out string userID, out string accessToken){
		userID = string.Empty;
		accessToken = string.Empty;
		if(FB.IsLoggedIn){
			userID = TwitchySingleton<FacebookManager>.instance.accessToken.UserId;
			accessToken = TwitchySingleton<FacebookManager>.instance.accessToken.TokenString;
			return true;
		}
		return false;
	}

    /// <summary>
    /// Runs once FB.Init finishes. It picks up a login kept from an earlier session so later calls
    /// can use the token without a new login.
    /// </summary>
    protected void OnInitCallback()
    {
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
            TwitchyDebug.Log("Initialized the Facebook SDK");
            if (FB.IsLoggedIn)
            {
                if (AccessToken.CurrentAccessToken != null)
                    TwitchySingleton<FacebookManager>.instance.accessToken = AccessToken.CurrentAccessToken;
                TwitchyDebug.Log("Initialized FB.IsLoggedIn true");
            }
        }
        else
        {
            TwitchyDebug.LogError("Failed to Initialize the Facebook SDK");
        }
    }

    /// <summary>
    /// For example, GetPictureURL("123", 50, 50) gives
    /// "/123/picture?g&amp;width=50&amp;height=50&amp;redirect=false".
    /// </summary>
    static string GetPictureURL(string facebookID, int? width = null, int? height = null, string type = null)
    {
        string url = string.Format("/{0}/picture", facebookID);
        string query = width != null ? "&width=" + width.ToString() : "";
        query += height != null ? "&height=" + height.ToString() : "";
        query += type != null ? "&type=" + type : "";
        query += "&redirect=false";
        if (query != "")
            url += ("?g" + query);
        Debug.Log("GetPictureURL:" + url);
        return url;
    }

    /// <summary>
    /// Expects the Graph picture response with redirect=false, a "data" object holding "url". It
    /// returns null when "url" is absent, and the cast throws when "data" is missing or not an
    /// object.
    /// </summary>
    static string DeserializePictureURLString(string response)
    {
        var picture = (Dictionary<string, object>)MiniJsonTools.JsonToDictionary(response)["data"];
        object imageUrl = null;
        if (picture.TryGetValue("url", out imageUrl))
        {
            return (string)imageUrl;
        }

        return null;
    }

    /// <summary>
    /// Waits for the download to finish. The callback then gets the texture, or null on any error
    /// or missing texture.
    /// </summary>
    IEnumerator LoadPictureEnumerator(string url, System.Action<Texture2D> callback)
    {
        Debug.Log("LoadPictureEnumerator:" + url.ToString());
        var www = new WWW(url);
        yield return www;
        if (Util.IsNullOrEmpty(www.error) && www.texture != null)
        {
            Debug.Log("LoadPictureEnumerator www.texture:" + www.texture.width);
            callback(www.texture);
        }
        else
        {
            Debug.Log("LoadPictureEnumerator error:" + www.error);
            callback(null);
        }
        www.Dispose();
    }

    public static void LoadPicture(string url, System.Action<Texture2D> callback)
    {
        // The coroutine runs on the singleton's GameObject, so it stops if that object is disabled
        // or destroyed before the download ends.
        TwitchySingleton<FacebookManager>.instance.StartCoroutine(TwitchySingleton<FacebookManager>.instance.LoadPictureEnumerator(url, callback));
    }

    static void LoadProfilePicture(string url, System.Action<Texture2D> callback)
    {
        // Works in two steps: a Graph request returns the picture's JSON description, and the URL
        // inside it is then downloaded.
        FB.API(url, HttpMethod.GET, delegate (IGraphResult result)
                {
                    if (result.Error != null)
                    {
                        callback(null);
                        return;
                    }

                    Debug.Log("LoadProfilePicture:" + result.ToString());
                    LoadPicture(DeserializePictureURLString(result.RawResult), callback);
                });
    }

    /// <summary>
    /// A cached sprite is handed to the callback at once. On a miss, a 64x64 square picture is
    /// requested and turned into a centered sprite at 100 pixels per unit. Failed requests are not
    /// cached, so a later call tries again.
    /// </summary>
    public static void GetProfilePicture(string userId, System.Action<Sprite> callback)
    {
        if (TwitchySingleton<FacebookManager>.instance.profilePictures == null)
        {
            TwitchySingleton<FacebookManager>.instance.profilePictures = new Dictionary<string, Sprite>();
        }
        if (TwitchySingleton<FacebookManager>.instance.profilePictures.ContainsKey(userId))
        {
            callback(TwitchySingleton<FacebookManager>.instance.profilePictures[userId]);
            return;
        }
        FB.API(userId + "/picture?type=square&height=64&width=64", HttpMethod.GET, delegate(IGraphResult result)
            {
                if (result.Texture != null)
                {
                    Sprite profilePicture = Sprite.Create(result.Texture, new Rect(0, 0, result.Texture.width, result.Texture.height), new Vector2(0.5f, 0.5f), 100f);
                    TwitchySingleton<FacebookManager>.instance.profilePictures[userId] = profilePicture;
                    callback(profilePicture);
                }
                else
                    callback(null);
            });
    }

    public static void GetPlayerProfilePicture(System.Action<Sprite> callback)
    {
        // With no stored token, the callback gets null and no request is made.
        if (TwitchySingleton<FacebookManager>.instance.accessToken == null)
        {
            callback(null);
            return;
        }

        GetProfilePicture("me", callback);
    }

    public static void SetProfilePicture(string userId, Image targetImg)
    {
        GetProfilePicture(userId, delegate (Sprite profilePicture)
        {
            // Checked inside the callback because the Image may be destroyed before the response
            // arrives.
            if (profilePicture != null && targetImg != null)
            {
                targetImg.sprite = profilePicture;
            }
        });
    }

    /// <summary>
    /// Only logs the raw response. An error result returns without logging anything.
    /// </summary>
    public static void LoadCurrentUserData()
    {
        FB.API("/me", HttpMethod.GET, delegate (IGraphResult result)
        {
            if (result.Error != null)
            {
                return;
            }

            TwitchyDebug.Log("LoadCurrentUserData:" + result.RawResult);
        });
    }
}
