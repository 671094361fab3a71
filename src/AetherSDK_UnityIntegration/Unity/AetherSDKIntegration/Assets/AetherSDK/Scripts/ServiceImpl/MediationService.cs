/*
 * Wraps a native Android mediation service for ad placements. The constructor creates a Java
 * listener object and registers it with that service. The public methods forward a method name,
 * the placement id and optional data serialized to JSON. messageDispatch turns each callback,
 * received as a method name plus string arguments, back into one of the C# events. Every forwarded
 * call looks the native service up again by the name "mediation".
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Aether
{
    /// <summary>
    /// Event data for placement callbacks. Data is null except for didPreload, which always gets a
    /// dictionary. Availability is true for didPreload, parsed from the text for
    /// didChangeAvailability, and false for the events raised through raise.
    /// </summary>
    public class MediationEventArgs : System.EventArgs
    {
        private String mPlacementId;
        private Dictionary<string, object> mData;
        private bool mAvailability;

        public MediationEventArgs(String placementId, Dictionary<string, object> data, bool availability)
        {
            mPlacementId = placementId;
            mData = data;
            mAvailability = availability;
        }

        public String PlacementId { get { return mPlacementId; } }
        public Dictionary<string, object> Data { get { return mData; } }
        public bool Availability { get { return mAvailability; } }
    }

    /// <summary>
    /// Failure callbacks carry only the placement id.
    /// </summary>
    public class MediationErrorEventArgs : System.EventArgs
    {
        private String mPlacementId;

        public MediationErrorEventArgs(String placementId)
        {
            mPlacementId = placementId;
        }

        public String PlacementId { get { return mPlacementId; } }
    }


    /// <summary>
    /// The attribute's name "mediation" is the same name that aethersdk_mediation_call passes to
    /// getService.
    /// </summary>
    [AetherServicePlugin("mediation")]
    public class MediationServiceImpl : MediationService, AetherService
    {
        /// <summary>
        /// Created and registered once, in the constructor, and kept for the life of the service.
        /// </summary>
        private AndroidJavaObject mListener;


        /// <summary>
        /// Constructing the service at once creates and registers the listener, so it needs a
        /// player where AndroidJavaObject works.
        /// </summary>
        public MediationServiceImpl() {
            aethersdk_mediation_initialize();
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
            // A null optData is passed on as a null argument; otherwise the dictionary goes as one
            // JSON string, e.g. {"k":1}.
            aethersdk_mediation_call("preloadEvent", PlacementId, (optData == null) ? (null) : (AetherJSON.Json.Serialize(optData)));
        }

        public void StartEvent(string PlacementId, Dictionary<string, object> optData) {
            aethersdk_mediation_call("startEvent", PlacementId, (optData == null) ? (null) : (AetherJSON.Json.Serialize(optData)));
        }

        public void SuppressEvents(bool active) {
            aethersdk_mediation_call("suppressEvents", active);
        }

        public void StopEvent(string PlacementId) {
            aethersdk_mediation_call("stopEvent", PlacementId);
        }
        #endregion // Public Members


        #region AetherService Members
        // args: [0] placement id, then the placement's JSON data (didPreload), "true"/"false" (didChangeAvailability)
        // or status|errCode|refId|msg (didFailToInit)
        public void messageDispatch(string method, string[] args) {
            // Every dispatch is logged, including unrecognised ones.
            Debug.Log("[Dispatch: MEDIATION][" + method + "]");
            switch(method)
            {
            case "didFailToInit":
                if (DidFailToInit != null)
                {
                    // Takes four arguments: an Int32 status, an Int64 code, then two texts where
                    // "nil" becomes null. Parse throws on non-numeric text.
                    DidFailToInit(this, new NetErrorEventArgs(Int32.Parse(args[0]), Int64.Parse(args[1]),
                        (args[2] == "nil") ? null : args[2], (args[3] == "nil") ? null : args[3]));
                }
                break;
            case "didPreload":
                if (DidPreload != null)
                {
                    // Joins every argument after the id back together with "|", undoing a split on
                    // that character inside the JSON. For example, ["p1", "{\"a\":\"x", "y\"}"]
                    // becomes {"a":"x|y"}.
                    string json = (args.Length > 1) ? String.Join("|", args, 1, args.Length - 1) : null;
                    // A result that is not a JSON object gives null from the cast. The ?? below
                    // then hands handlers an empty dictionary.
                    Dictionary<string, object> data = AetherJSON.Json.Deserialize(json) as Dictionary<string, object>;
                    DidPreload(this, new MediationEventArgs(args[0], data ?? new Dictionary<string, object>(), true));
                }
                break;
            case "didChangeAvailability":
                if (DidChangeAvailability != null)
                {
                    // Availability is true only for the exact text "true"; a missing second
                    // argument or any other text gives false.
                    DidChangeAvailability(this, new MediationEventArgs(args[0], null, args.Length > 1 && args[1] == "true"));
                }
                break;
            case "didStart":        raise(DidStart, args[0]); break;
            case "didClick":        raise(DidClick, args[0]); break;
            case "didStop":         raise(DidStop, args[0]); break;
            case "didConfirmReward": raise(DidConfirmReward, args[0]); break;
            case "didFailToPreload": raiseError(DidFailToPreload, args[0]); break;
            case "didFailToStart":  raiseError(DidFailToStart, args[0]); break;
            case "didFailReward":   raiseError(DidFailReward, args[0]); break;
            default:
                // Unknown method names are logged and otherwise ignored.
                Debug.Log("Warning - Unrecognized dispatch received: " + method);
                break;
            }
        }

        private void raise(EventHandler<MediationEventArgs> handler, string placementId) {
            // Events raised here carry null Data and an Availability of false.
            if (handler != null) handler(this, new MediationEventArgs(placementId, null, false));
        }

        private void raiseError(EventHandler<MediationErrorEventArgs> handler, string placementId) {
            if (handler != null) handler(this, new MediationErrorEventArgs(placementId));
        }
        #endregion // AetherService Members


        #region AetherSDK MediationService native methods
        // Platform-Specific
        private void aethersdk_mediation_initialize() {
            mListener = new AndroidJavaObject("com/dorvivo/aethersdkbridgeandroid/MediationServiceListener");
            aethersdk_mediation_call("registerListener", mListener);
        }

        private void aethersdk_mediation_call(string method, params object[] args) {
            // Each call creates a new AndroidJavaClass and fetches the service again. The params
            // array then goes to the Java method as its arguments.
            AndroidJavaClass aetherPlugin = new AndroidJavaClass("com/dorvivo/aether/AetherSDK");
            AndroidJavaObject svc_mediation = (AndroidJavaObject)aetherPlugin.CallStatic<AndroidJavaObject>("getService", "mediation");
            svc_mediation.Call(method, args);
        }
        #endregion // AetherSDK MediationService native methods
    }
}
