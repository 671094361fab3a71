using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Aether
{
    /// <summary>
    /// Singleton host for the service plugins. It lives on a persistent GameObject named
    /// "AetherSDK", and the native bridge is given that name so it can route dispatch calls to it.
    /// </summary>
    public class SDK : MonoBehaviour
    {
        private static object lockObj = new object();
        private static SDK instance;
        private static GameObject aetherSDKObj = null;

        private Dictionary<string, AetherService> mServices = new Dictionary<string, AetherService>();

        #region AetherSDK native methods
        // Platform-Specific
        private static void aethersdk_setGameObject(string gameObjectName)
        {
            AndroidJavaClass pluginClass = new AndroidJavaClass("com.dorvivo.aethersdkbridgeandroid.AetherSDKBridge");
            pluginClass.CallStatic("setGameObjectName", gameObjectName);
        }
        #endregion // AetherSDK native methods

        public static event Action OnSDKInitialized;

        public static void Init()
        {
            // The unlocked check skips the lock once the instance exists. The second check inside
            // the lock stops two threads from both creating one.
            if (instance == null) // given lock - better to reduce locking constraint
            {
                lock (SDK.lockObj) // ensures only 1 thread can enter block
                {
                    if (instance == null) // double check within lock
                    {
                        aetherSDKObj = new GameObject();
                        DontDestroyOnLoad(aetherSDKObj);
                        instance = aetherSDKObj.AddComponent<SDK>();
                        // The name must be set before it is passed to the native bridge, which is
                        // told to target exactly this object name.
                        aetherSDKObj.name = "AetherSDK";

                        aethersdk_setGameObject(aetherSDKObj.name);
                    }
                }
            }
        }

        public static AetherService getService(string serviceName)
        {
            if (instance == null) return null;
            return instance._getService(serviceName);
        }

        /// <summary>
        /// Unity calls this after Init has returned, not inside AddComponent, so handlers added to
        /// OnSDKInitialized right after Init still fire. Services are built here, so getService
        /// returns null before this point.
        /// </summary>
        public void Start()
        {
            loadServicePlugins();
            if (OnSDKInitialized != null) OnSDKInitialized();
        }

        #region AetherSDK message dispatch
        // Called from the plugin implementation for message callback dispatches
        public void dispatch(string message)
        {
            // CALL_DISPATCH: svc_name://call_name#params -----> EXAMPLE: 'auth://authenticate#argArr[0]|argArr[1]|...|argArr[n]'

            string callback_pattern = "([a-zA-Z0-9]+):\\/\\/([a-zA-Z0-9]+)#(.*)";
            Match callback_match = Regex.Match(message, callback_pattern);
            if (callback_match.Groups.Count == 4)
            {
                string svc_name = callback_match.Groups[1].Value;
                string call_name = callback_match.Groups[2].Value;
                string[] args = callback_match.Groups[3].Value.Split("|".ToCharArray());

                // Messages for an unregistered service name are dropped.
                AetherService service = this._getService(svc_name);
                if (service != null)
                {
                    service.messageDispatch(call_name, args);
                }
            }
        }
        #endregion // AetherSDK message dispatch

        /// <summary>
        /// Returns null for unknown names. A null name throws from ContainsKey.
        /// </summary>
        public AetherService _getService(string serviceName)
        {
            if (mServices.ContainsKey(serviceName))
            {
                return mServices[serviceName];
            }
            return null;
        }

        /// <summary>
        /// Each tagged type needs a public parameterless constructor. Tagged types that do not
        /// implement AetherService are skipped. Constructing a service runs its native setup.
        /// </summary>
        private void loadServicePlugins()
        {
            Assembly[] currentAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly assembly in currentAssemblies)
            {
                foreach (System.Type aType in assembly.GetTypes())
                {
                    object[] atts = aType.GetCustomAttributes(typeof(AetherServicePlugin), true);
                    if (atts.Length > 0)
                    {
                        AetherService plugin = Activator.CreateInstance(aType) as AetherService;
                        if (plugin != null)
                        {
                            // Only the first attribute's id is used. A second type with the same
                            // id makes Add throw and ends the scan.
                            mServices.Add(((AetherServicePlugin)atts[0]).id, plugin);
                        }
                    }
                }
            }
        }
    }
}
