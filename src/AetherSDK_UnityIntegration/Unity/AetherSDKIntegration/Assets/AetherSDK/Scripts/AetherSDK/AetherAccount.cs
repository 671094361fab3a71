using System;
using UnityEngine;
using System.Collections.Generic;

namespace Aether
{
    /// <summary>
    /// Account built from the auth service's callbacks: a UID plus every identity linked to it.
    /// </summary>
    public class AetherAccount
    {
        private String mUID;
        private List<AetherIdentity> mIdentities = new List<AetherIdentity>();

        public AetherAccount() {}

        public String UID {
            get { return mUID; }
            set { mUID = value; }
        }


        /// <summary>
        /// There is no null or duplicate check, and identities stay in insertion order.
        /// </summary>
        public void addIdentity(AetherIdentity ident) { 
            mIdentities.Add(ident); 
        }

        /// <summary>
        /// Returns the live list, so changes made by callers alter this account.
        /// </summary>
        public List<AetherIdentity> Identities {
            get { return mIdentities; }
        }
    }

    /// <summary>
    /// Base for login identities. Each subclass fixes its Type and the idType tag written by
    /// ToJson.
    /// </summary>
    [System.Serializable]
    public abstract class AetherIdentity {
        public abstract IdentityType Type { get; }
        public String Id { get; set; }
        public String Token { get; set; }
        public abstract String ToJson();
    }


    [System.Serializable]
    public class MasterIdentity : AetherIdentity {

        public MasterIdentity(String uid) {
            Id = uid;
            Token = null;
        }

        /// <summary>
        /// Token is held on the object only; ToJson never writes it for this type.
        /// </summary>
        public MasterIdentity(String uid, String token) {
            Id = uid;
            Token = token;
        }

        public override IdentityType Type {
            get { return IdentityType.MASTER; }
        }

        public override String ToJson() {
            Dictionary<string, object> dict = new Dictionary<string, object>() {
                { "idType", "uid" },
                { "id", Id }
            };

            return AetherJSON.Json.Serialize(dict);
        }
    }

    [System.Serializable]
    public class CustomIdentity : AetherIdentity {
        /// <summary>
        /// When data is null, Token keeps its default of null. ToJson never includes Token.
        /// </summary>
        public CustomIdentity(String id, String data = null) {
            Id = id;
            if (data != null) Token = data;
        }

        public override IdentityType Type {
            get { return IdentityType.CUSTOM; }
        }

        public override String ToJson() {
            Dictionary<string, object> dict = new Dictionary<string, object>() {
                { "idType", "custom" },
                { "id", Id }
            };

            return AetherJSON.Json.Serialize(dict);
        }
    }

    [System.Serializable]
    public class UserPwIdentity : AetherIdentity {

        public UserPwIdentity(String username, String pw) {
            Id = username;
            Token = pw;
        }

        public override IdentityType Type {
            get { return IdentityType.USERPW; }
        }

        /// <summary>
        /// Token is sent under the "pw" key.
        /// </summary>
        public override String ToJson() {
            Dictionary<string, object> dict = new Dictionary<string, object>() {
                { "idType", "pw" },
                { "id", Id },
                { "pw", Token }
            };

            return AetherJSON.Json.Serialize(dict);
        }
    }

    [System.Serializable]
    public class FacebookIdentity : AetherIdentity {

        public FacebookIdentity(String fbid, String token) {
            Id = fbid;
            Token = token;
        }

        public override IdentityType Type {
            get { return IdentityType.FACEBOOK; }
        }

        /// <summary>
        /// Token is sent under "token" next to the id.
        /// </summary>
        public override String ToJson()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>() {
                { "idType", "fb" },
                { "id", Id },
                { "token", Token }
            };

            return AetherJSON.Json.Serialize(dict);
        }
    }
}
