using System;
using UnityEngine;
using System.Collections.Generic;

namespace Aether
{
    /// <summary>
    /// Failure details from a native callback. Reference id and message are null when the callback
    /// sent "nil". Fields are fixed at construction.
    /// </summary>
    public class NetErrorEventArgs : System.EventArgs
    {
        private int mStatus;
        private long mErrCode;
        private String mRefId;
        private String mMsg;

        public NetErrorEventArgs(int status, long errCode, String refId, String msg)
        {
            mStatus = status;
            mErrCode = errCode;
            mRefId = refId;
            mMsg = msg;
        }

        public int Status { get { return mStatus; } }
        public long ErrorCode { get { return mErrCode; } }
        public String RefId { get { return mRefId; } }
        public String Msg { get { return mMsg; } }
    }

    public class AuthEventArgs : System.EventArgs
    {
        public AetherAccount Account;
        public AuthEventArgs(AetherAccount acct) { Account = acct; }
    }


    /// <summary>
    /// Registered as "auth". Results come back through SDK.dispatch with the "auth" prefix and are
    /// turned into events in messageDispatch.
    /// </summary>
    [AetherServicePlugin("auth")]
    public class AetherServiceImpl : AuthService, AetherService
    {
        private AndroidJavaObject mListener;


        public AetherServiceImpl() {
            aethersdk_auth_initialize();
        }

        ~AetherServiceImpl() {
            aethersdk_auth_finalize();
        }


        public event EventHandler<AuthEventArgs> OnAuthenticated;
        public event EventHandler<AuthEventArgs> OnAuthenticationRenewed;
        public event EventHandler<NetErrorEventArgs> OnAuthenticationFailed;
        public event EventHandler OnLinkIdentity;
        public event EventHandler<NetErrorEventArgs> OnLinkIdentityFailed;


        #region Public Members
        public void SetEndpoint(String endpoint) {
            aethersdk_auth_override_endpoint(endpoint);
        }

        /// <summary>
        /// services is joined with "," here and split again before the native call:
        /// {"mediation","ads"} becomes "mediation,ads" and then ["mediation","ads"]. A name
        /// containing a comma becomes two names, and a null array throws from String.Join. A null
        /// ident sends a null identity.
        /// </summary>
        public void Authenticate(String apiKey, String secret, String[] services, AetherIdentity ident) {
            string apiKey_ = apiKey;
            string secret_ = secret;
            string services_ = String.Join(",", services);
            string identity_ = (ident == null) ? (null) : (ident.ToJson());

            aethersdk_auth_authenticate(apiKey_, secret_, services_, identity_);
        }

        /// <summary>
        /// altId must not be null, since ToJson is called on it directly.
        /// </summary>
        public void LinkIdentity(AetherIdentity altId) {
            aethersdk_auth_linkidentity(altId.ToJson());
        }
        #endregion // Public Members


        #region AetherService Members
        /// <summary>
        /// Each case builds event arguments only when a handler is subscribed. args comes from
        /// dispatch's split on '|'.
        /// </summary>
        public void messageDispatch(string method, string[] args) {
            Debug.Log("[Dispatch: AUTH][" + method + "]");
            switch(method)
            {
            case "onAuthenticated":
                if (OnAuthenticated != null)
                {
                    // args[0] holds the whole account JSON only if that JSON contains no '|'.
                    AetherAccount acct = deserializeAccount(args[0]);
                    if (acct != null)
                    {
                        OnAuthenticated(this, new AuthEventArgs(acct));
                    } else {
                        Debug.Log("Warning - could not deserialize " + args[0]);
                    }
                }
                break;
            case "onAuthenticationRenewed":
                if (OnAuthenticationRenewed != null)
                {
                    AetherAccount acct = deserializeAccount(args[0]);
                    if (acct != null)
                    {
                        OnAuthenticationRenewed(this, new AuthEventArgs(acct));
                    } else {
                        Debug.Log("Warning - could not deserialize " + args[0]);
                    }
                }
                break;
            case "onAuthenticationFailed":
                if (OnAuthenticationFailed != null)
                {
                    // Expects four args: status, error code, reference id and message. Parse
                    // throws on non-numeric text, and the literal "nil" becomes null for the last
                    // two.
                    OnAuthenticationFailed(this, new NetErrorEventArgs(Int32.Parse(args[0]), Int64.Parse(args[1]),
                        (args[2] == "nil") ? null : args[2], (args[3] == "nil") ? null : args[3]));
                }
                break;
            case "onLinkIdentity":
                if (OnLinkIdentity != null)
                {
                    OnLinkIdentity(this, new System.EventArgs());
                }
                break;
            case "onLinkIdentityFailed":
                if (OnLinkIdentityFailed != null)
                {
                    OnLinkIdentityFailed(this, new NetErrorEventArgs(Int32.Parse(args[0]), Int64.Parse(args[1]),
                        (args[2] == "nil") ? null : args[2], (args[3] == "nil") ? null : args[3]));
                }
                break;
            default:
                Debug.Log("Warning - Unrecognized dispatch received: " + method);
                break;
            }
        }
        #endregion // AetherService Members


        #region Identity Deserialization
        /// <summary>
        /// Returns null when jsonstr is not a JSON object.
        /// </summary>
        public AetherIdentity deserializeIdentity(string jsonstr) {
            Dictionary<string, object> dict = AetherJSON.Json.Deserialize(jsonstr) as Dictionary<string, object>;
            return identityFromJSON(dict);
        }

        /// <summary>
        /// Requires "idType" and "uid" keys, because the indexer throws if either is missing.
        /// Unknown types and "svc" give null.
        /// </summary>
        public AetherIdentity identityFromJSON(Dictionary<string, object> json) {
            if (json != null) {
                string idType       = json["idType"] as string;
                string identity     = json["uid"] as string;

                switch(idType) {
                    case "uid":
                        {
                            return new MasterIdentity(identity);
                        }
                    case "pw":
                        {
                            string pw = json["pw"] as string;
                            return new UserPwIdentity(identity, pw);
                        }
                    case "fb":
                        {
                            string token = json["token"] as string;
                            return new FacebookIdentity(identity, token);
                        }
                    case "svc":
                        {
                            Debug.Log("Warning: Service Identity not yet implemented.");
                            return null;
                        }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when the JSON is not an object. "uid" and "ids" must both be present. If
        /// "ids" is not a list, the account has no identities. Entries that are not objects or have
        /// unsupported types are dropped.
        /// </summary>
        public AetherAccount deserializeAccount(string jsonstr) {
            Dictionary<string, object> dict = AetherJSON.Json.Deserialize(jsonstr) as Dictionary<string, object>;
            if (dict != null) {

                AetherAccount account = new AetherAccount();
                account.UID = dict["uid"] as string;

                List<object> idList = dict["ids"] as List<object>;
                if (idList != null) {
                    foreach (object item in idList) {
                        var json = item as Dictionary<string, object>;
                        AetherIdentity ident = identityFromJSON(json);
                        if (ident != null) {
                            account.addIdentity(ident);
                        }
                    }
                }

                return account;
            }
            return null;
        }
        #endregion // Identity Deserialization


        #region AetherSDK AuthService native methods
        // Platform-Specific
        private void aethersdk_auth_initialize() {
            // The listener instance is kept so the finalizer removes the same object it
            // registered.
            mListener = new AndroidJavaObject("com/dorvivo/aethersdkbridgeandroid/AuthServiceListener");

            AndroidJavaClass aetherPlugin = new AndroidJavaClass("com/dorvivo/aether/AetherSDK");
            AndroidJavaObject svc_auth = (AndroidJavaObject)aetherPlugin.CallStatic<AndroidJavaObject>("getService", "auth");
            svc_auth.Call("registerListener", mListener);
        }

        private void aethersdk_auth_authenticate(string apiKey, string secret, string services, string identity) {
            AndroidJavaClass aetherPlugin = new AndroidJavaClass("com/dorvivo/aether/AetherSDK");
            AndroidJavaObject svc_auth = (AndroidJavaObject)aetherPlugin.CallStatic<AndroidJavaObject>("getService", "auth");
            // An empty services string splits into one empty name, so native code always receives
            // at least one entry.
            svc_auth.Call("authenticate", apiKey, secret, services.Split(","[0]), identity);
        }

        private void aethersdk_auth_linkidentity(string aetherId) {
            AndroidJavaClass aetherPlugin = new AndroidJavaClass("com/dorvivo/aether/AetherSDK");
            AndroidJavaObject svc_auth = (AndroidJavaObject)aetherPlugin.CallStatic<AndroidJavaObject>("getService", "auth");
            svc_auth.Call("linkIdentity", aetherId);
        }

        private void aethersdk_auth_override_endpoint(string endpoint) {
            AndroidJavaClass aetherPlugin = new AndroidJavaClass("com/dorvivo/aether/AetherSDK");
            AndroidJavaObject svc_auth = (AndroidJavaObject)aetherPlugin.CallStatic<AndroidJavaObject>("getService", "auth");
            svc_auth.Call("overrideEndpoint", endpoint);
        }

        private void aethersdk_auth_finalize() {
            AndroidJavaClass aetherPlugin = new AndroidJavaClass("com/dorvivo/aether/AetherSDK");
            AndroidJavaObject svc_auth = (AndroidJavaObject)aetherPlugin.CallStatic<AndroidJavaObject>("getService", "auth");
            svc_auth.Call("removeListener", mListener);
        }
        #endregion // AetherSDK AuthService native methods
    }
}
