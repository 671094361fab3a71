using UnityEngine;

namespace Aether
{
    /// <summary>
    /// Registered as "locale". It needs no native setup at construction and ignores dispatched
    /// callbacks.
    /// </summary>
    [AetherServicePlugin("locale")]
    public class LocaleServiceImpl : LocaleService, AetherService
    {
        public LocaleServiceImpl()
        {
        }

        #region AetherService Members
        public void messageDispatch(string method, string[] args)
        {
        }
        #endregion // AetherService Members

        #region AetherSDK LocaleService native methods
        // Platform-Specific
        private string aethersdk_locale_getcurrentlocale()
        {
            AndroidJavaClass aetherPlugin = new AndroidJavaClass("com/dorvivo/aether/AetherSDK");
            AndroidJavaObject svc_locale = (AndroidJavaObject)aetherPlugin.CallStatic<AndroidJavaObject>("getService", "locale");
            string locale = svc_locale.Call<string>("getCurrentLocale");

            return locale;
        }
        #endregion // AetherSDK LocaleService native methods

        #region Public Members
        /// <summary>
        /// Queries the native locale service on every call; nothing is cached here.
        /// </summary>
        public string getCurrentLocale()
        {
            return aethersdk_locale_getcurrentlocale();
        }
        #endregion // Public Members
    }
}
