using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace Aether {
    /// <summary>
    /// Registered as "analytics". The native session starts in the constructor, so the S_ANDROID_*
    /// keys must already be set when the SDK builds its services.
    /// </summary>
    [AetherServicePlugin("analytics")]
    public class AnalyticsServiceImpl : AnalyticsService, AetherService
    {
        public AnalyticsServiceImpl() {
            aethersdk_analytics_initialize();
        }

        #region Public Members
        public void SetLogEventFilter(int bits) {
            aethersdk_analytics_setlogeventfilter(bits);
        }

        public void LogEvent(string eventName)
        {
            aethersdk_analytics_logevent(eventName);
        }

        /// <summary>
        /// Parameters go to JSON and back into a dictionary before reaching Java, and only string
        /// values survive. For example, {"level": 3, "mode": "hard"} reaches Java as {"mode":
        /// "hard"}.
        /// </summary>
        public void LogEvent(string eventName, Dictionary<string, object> eventParams)
        {
            aethersdk_analytics_logevent(eventName, AetherJSON.Json.Serialize(eventParams));
        }

        public void SetCustomerID(string cid)
        {
            aethersdk_analytics_setcustomerid(cid);
        }
        #endregion // Public Members


        #region AetherService Members
        /// <summary>
        /// Native analytics callbacks are ignored.
        /// </summary>
        public void messageDispatch(string method, string[] args)
        {                       
        }
        #endregion // AetherService Members


        #region Private static helpers
        // Private - java map building helper
        private static AndroidJavaObject CreateJavaMapFromDictionary(System.Collections.Generic.IDictionary<string, object> parameters) {
            // Builds a java.util.HashMap from string-valued entries only; other values are
            // skipped, not converted. A null dictionary makes the foreach throw.
            AndroidJavaObject HashMap = new AndroidJavaObject("java.util.HashMap");
            // The put method ID is looked up once and reused for every entry.
            IntPtr putMethod = AndroidJNIHelper.GetMethodID(HashMap.GetRawClass(), "put", "(Ljava/lang/Object;Ljava/lang/Object;)Ljava/lang/Object;");

            // One argument array is reused, and both slots are overwritten before each put.
            object[] args = new object[2];
            foreach (KeyValuePair<string, object> pair in parameters) {
                if (!(pair.Value is string))
                    continue;
                // The using blocks release the C# wrappers after put, while the Java map keeps its
                // own references to the strings.
                using (AndroidJavaObject k = new AndroidJavaObject("java.lang.String", pair.Key))
                using (AndroidJavaObject v = new AndroidJavaObject("java.lang.String", pair.Value)) {
                    args[0] = k;
                    args[1] = v;
                    AndroidJNI.CallObjectMethod(HashMap.GetRawObject(), putMethod, AndroidJNIHelper.CreateJNIArgArray(args));
                }
            }
            return HashMap;
        }
        #endregion // Private static helpers


        #region AetherSDK AnalyticsService native methods
        // Platform-Specific
        private static void aethersdk_analytics_initialize()
        {
            AndroidJavaClass aetherPlugin = new AndroidJavaClass("com/dorvivo/aether/AetherSDK");
            AndroidJavaObject svc_analytics = (AndroidJavaObject)aetherPlugin.CallStatic<AndroidJavaObject>("getService", "analytics");

            // The keys name the providers the native session starts. The values come from the
            // statics copied in AetherSDKIntegration.Start.
            AndroidJavaObject java_inits = AnalyticsServiceImpl.CreateJavaMapFromDictionary(new Dictionary<string, object>()
                {
                    { "flurry", AetherSDKIntegration.S_ANDROID_FLURRY_APIKEY },
                    { "appsflyer", AetherSDKIntegration.S_ANDROID_APPSFLYER_APIKEY }
                }
            );

            svc_analytics.Call("startSession", java_inits);
        }

        /// <summary>
        /// bits is passed unchanged; its meaning is set by the native filter.
        /// </summary>
        private static void aethersdk_analytics_setlogeventfilter(int bits)
        {
            AndroidJavaClass aetherPlugin = new AndroidJavaClass("com/dorvivo/aether/AetherSDK");
            AndroidJavaObject svc_analytics = (AndroidJavaObject)aetherPlugin.CallStatic<AndroidJavaObject>("getService", "analytics");
            svc_analytics.Call("setLogEventFilter", bits);
        }

        private static void aethersdk_analytics_logevent(string eventName)
        {
            AndroidJavaClass aetherPlugin = new AndroidJavaClass("com/dorvivo/aether/AetherSDK");
            AndroidJavaObject svc_analytics = (AndroidJavaObject)aetherPlugin.CallStatic<AndroidJavaObject>("getService", "analytics");
            svc_analytics.Call("logEvent", eventName);
        }

        private static void aethersdk_analytics_logevent(string eventName, string eventParams)
        {
            // If eventParams is not a JSON object, dict is null and the map helper throws.
            var dict = AetherJSON.Json.Deserialize(eventParams) as Dictionary<string, object>;
            AndroidJavaObject params_dict = CreateJavaMapFromDictionary(dict);

            AndroidJavaClass aetherPlugin = new AndroidJavaClass("com/dorvivo/aether/AetherSDK");
            AndroidJavaObject svc_analytics = (AndroidJavaObject)aetherPlugin.CallStatic<AndroidJavaObject>("getService", "analytics");
            svc_analytics.Call("logEvent", eventName, params_dict);
        }

        private static void aethersdk_analytics_setcustomerid(string cid)
        {
            AndroidJavaClass aetherPlugin = new AndroidJavaClass("com/dorvivo/aether/AetherSDK");
            AndroidJavaObject svc_analytics = (AndroidJavaObject)aetherPlugin.CallStatic<AndroidJavaObject>("getService", "analytics");
            svc_analytics.Call("setCustomerID", cid);
        }
        #endregion // AetherSDK AnalyticsService native methods
    }
}
