using System;
using UnityEngine;
using System.Collections.Generic;

namespace Aether
{
    public class MediationEventArgs : System.EventArgs
    {
        private string mPlacementId;
        private Dictionary<string, object> mData;
        private bool mAvailability;

        public MediationEventArgs(string placementId, Dictionary<string, object> data, bool availability)
        {
            mPlacementId = placementId;
            mData = data;
            mAvailability = availability;
        }

        public string PlacementId { get { return mPlacementId; } }
        public Dictionary<string, object> Data { get { return mData; } }
        public bool Availability { get { return mAvailability; } }
    }

    public class MediationErrorEventArgs : NetErrorEventArgs
    {
        private string mPlacementId;

        public MediationErrorEventArgs(string placementId, int status, long errCode, String refId, String msg)
            : base(status, errCode, refId, msg)
        {
            mPlacementId = placementId;
        }

        public string PlacementId { get { return mPlacementId; } }
    }


    [AetherServicePlugin("mediation")]
    public class MediationServiceImpl : MediationService, AetherService
    {
        private AndroidJavaObject mListener;


        public MediationServiceImpl() {
            aethersdk_mediation_initialize();
        }

        ~MediationServiceImpl() {
            aethersdk_mediation_finalize();
        }


        public event EventHandler<NetErrorEventArgs> DidFailToInit;
        public event EventHandler<MediationEventArgs> DidPreload;
        public event EventHandler<MediationErrorEventArgs> DidFailToPreload;
        public event EventHandler<MediationEventArgs> DidStart;
        public event EventHandler<MediationErrorEventArgs> DidFailToStart;
        public event EventHandler<MediationEventArgs> DidClick;
        public event EventHandler<MediationEventArgs> DidStop;
        public event EventHandler<MediationEventArgs> DidConfirmReward;
        public event EventHandler<MediationErrorEventArgs> DidFailReward;
        public event EventHandler<MediationEventArgs> DidChangeAvailability;


        #region Public Members
        public void PreloadEvent(string PlacementId, Dictionary<string, object> optData) {
            aethersdk_mediation_call("preloadEvent", PlacementId, (optData == null) ? (null) : (AetherJSON.Json.Serialize(optData)));
        }

        public void StartEvent(string PlacementId, Dictionary<string, object> optData) {
            aethersdk_mediation_call("startEvent", PlacementId, (optData == null) ? (null) : (AetherJSON.Json.Serialize(optData)));
        }

        public void SuppressEvents(bool active) {
            AndroidJavaClass aetherPlugin = new AndroidJavaClass("com/dorvivo/aether/AetherSDK");
            AndroidJavaObject svc_mediation = (AndroidJavaObject)aetherPlugin.CallStatic<AndroidJavaObject>("getService", "mediation");
            svc_mediation.Call("suppressEvents", active);
        }

        public void StopEvent(string PlacementId) {
            AndroidJavaClass aetherPlugin = new AndroidJavaClass("com/dorvivo/aether/AetherSDK");
            AndroidJavaObject svc_mediation = (AndroidJavaObject)aetherPlugin.CallStatic<AndroidJavaObject>("getService", "mediation");
            svc_mediation.Call("stopEvent", PlacementId);
        }
        #endregion // Public Members


        #region AetherService Members
        /// <summary>
        /// args: the placement id first; then for an error status|errCode|refId|msg,
        /// for a preload its data as JSON, for an availability change "true" or "false".
        /// </summary>
        public void messageDispatch(string method, string[] args) {
            Debug.Log("[Dispatch: MEDIATION][" + method + "]");
            switch(method)
            {
            case "didFailToInit":
                if (DidFailToInit != null)
                {
                    DidFailToInit(this, new NetErrorEventArgs(Int32.Parse(args[0]), Int64.Parse(args[1]),
                        (args[2] == "nil") ? null : args[2], (args[3] == "nil") ? null : args[3]));
                }
                break;
            case "didPreload":
                raise(DidPreload, args, true);
                break;
            case "didFailToPreload":
                raiseError(DidFailToPreload, args);
                break;
            case "didStart":
                raise(DidStart, args, false);
                break;
            case "didFailToStart":
                raiseError(DidFailToStart, args);
                break;
            case "didClick":
                raise(DidClick, args, false);
                break;
            case "didStop":
                raise(DidStop, args, false);
                break;
            case "didConfirmReward":
                raise(DidConfirmReward, args, false);
                break;
            case "didFailReward":
                raiseError(DidFailReward, args);
                break;
            case "didChangeAvailability":
                raise(DidChangeAvailability, args, args.Length > 1 && args[1] == "true");
                break;
            default:
                Debug.Log("Warning - Unrecognized dispatch received: " + method);
                break;
            }
        }

        private void raise(EventHandler<MediationEventArgs> handler, string[] args, bool availability) {
            if (handler == null)
            {
                return;
            }
            Dictionary<string, object> data = null;
            if (args.Length > 1 && args[1] != "nil" && args[1] != "true" && args[1] != "false")
            {
                data = AetherJSON.Json.Deserialize(args[1]) as Dictionary<string, object>;
            }
            handler(this, new MediationEventArgs(args[0], data, availability));
        }

        private void raiseError(EventHandler<MediationErrorEventArgs> handler, string[] args) {
            if (handler == null)
            {
                return;
            }
            handler(this, new MediationErrorEventArgs(args[0], Int32.Parse(args[1]), Int64.Parse(args[2]),
                (args[3] == "nil") ? null : args[3], (args[4] == "nil") ? null : args[4]));
        }
        #endregion // AetherService Members


        #region AetherSDK MediationService native methods
        // Platform-Specific
        private void aethersdk_mediation_initialize() {
            mListener = new AndroidJavaObject("com/dorvivo/aethersdkbridgeandroid/MediationServiceListener");

            AndroidJavaClass aetherPlugin = new AndroidJavaClass("com/dorvivo/aether/AetherSDK");
            AndroidJavaObject svc_mediation = (AndroidJavaObject)aetherPlugin.CallStatic<AndroidJavaObject>("getService", "mediation");
            svc_mediation.Call("registerListener", mListener);
        }

        private void aethersdk_mediation_call(string method, string placementId, string optData) {
            AndroidJavaClass aetherPlugin = new AndroidJavaClass("com/dorvivo/aether/AetherSDK");
            AndroidJavaObject svc_mediation = (AndroidJavaObject)aetherPlugin.CallStatic<AndroidJavaObject>("getService", "mediation");
            svc_mediation.Call(method, placementId, optData);
        }

        private void aethersdk_mediation_finalize() {
            AndroidJavaClass aetherPlugin = new AndroidJavaClass("com/dorvivo/aether/AetherSDK");
            AndroidJavaObject svc_mediation = (AndroidJavaObject)aetherPlugin.CallStatic<AndroidJavaObject>("getService", "mediation");
            svc_mediation.Call("removeListener", mListener);
        }
        #endregion // AetherSDK MediationService native methods
    }
}
