/*
 * Wraps the Aether mediation service so game code can preload, show and hide ads by placement ID
 * and get results through string delegates. Calls made before the SDK reports initialization are
 * queued in pendingForPreload and pendingForStart. SDK_OnSDKInitialized subscribes to the auth and
 * mediation events, then replays the queued preloads before the queued starts. Each placement
 * moves through preloadingList, readyList and startedList as mediation events arrive. A start
 * requested before its ad is ready preloads the ad first, and HandleDidPreload then starts it. The
 * auth callbacks link the player ID, taken from Initialize or the saved credential, to the Aether
 * account.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Aether;
using AetherJSON;

public class AdManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Start to run and null until then; the static ad helpers dereference it
    /// directly, so they need Start to have run.
    /// </summary>
    static AdManager INSTANCE = null;
    public static AdManager Instance
    {
        get { return INSTANCE; }
    }

    AuthService auth;
    MediationService mediation;
    /// <summary>
    /// Static, so it survives OnDisable; OnEnable reads it to resubscribe to the services of an SDK
    /// that initialized earlier.
    /// </summary>
    static bool mediationReady = false;

    /// <summary>
    /// IDs with a preload request in flight; removed on preload success, preload failure, start or
    /// failure to start.
    /// </summary>
    [SerializeField]
    HashSet<string> preloadingList;
    /// <summary>
    /// IDs whose ad can be started right now; IsPlacementAdReady and StartEvent check it.
    /// </summary>
    [SerializeField]
    HashSet<string> readyList;
    /// <summary>
    /// IDs currently showing; filled by HandleDidStart and emptied by StopEvent or HandleDidStop.
    /// </summary>
    [SerializeField]
    HashSet<string> startedList;
    /// <summary>
    /// IDs that StartEvent was asked to show before they were ready; HandleDidPreload starts them
    /// and HandleDidFailToPreload drops them.
    /// </summary>
    [SerializeField]
    List<string> startWaitingList;
    /// <summary>
    /// Preloads requested before initialization, kept in request order without duplicates;
    /// DoPreload drains it.
    /// </summary>
    [SerializeField]
    List<string> pendingForPreload;
    /// <summary>
    /// Latest optData for each queued preload; a second queued call for the same ID replaces the
    /// first call's data.
    /// </summary>
    Dictionary<string, object> pendingOptData;
    /// <summary>
    /// Data from each placement's last DidPreload, returned by GetPlacementData and dropped by
    /// StopEvent.
    /// </summary>
    Dictionary<string, object> loadedPlacementData;
    /// <summary>
    /// Start options kept per placement until the mediation start call, so they survive queueing
    /// and the auto-preload detour.
    /// </summary>
    Dictionary<string, Dictionary<string, object>> pendingStartOptData;
    /// <summary>
    /// Starts requested before initialization; DoStart replays them after DoPreload.
    /// </summary>
    [SerializeField]
    List<string> pendingForStart;


        
    public Delegate.StringDelegate AdStarted;
    public Delegate.StringDelegate AdLoaded;
    public Delegate.StringDelegate AdClosed;
    public Delegate.StringDelegate AdStopped;
    public Delegate.StringDelegate AdAvailabilityChanged;
    public Delegate.StringDelegate AdRewardReceived;
    public Delegate.StringDelegate AdRewardFail;
    public Delegate.StringDelegate AdFailedToLoad;
    public Delegate.StringDelegate AdFailedToStart;
    public bool IsInitialized { get { return mediationReady; } }
    /// <summary>
    /// Invoked at the end of SDK_OnSDKInitialized, after the queued requests have been replayed.
    /// </summary>
    public Action onInitializedCallbeck;

	void Start ()
	{
        // Only the first instance to start becomes the singleton; later instances still make their
        // own OnEnable subscriptions.
        if (INSTANCE == null)
        {
            INSTANCE = this;
        }
	}

    static string UID = null;
    /// <summary>
    /// Stores the player ID and links it at once if an Aether account is already known; otherwise
    /// OnAuthenticated links it later. The callback gets true only when an AdManager has started.
    /// </summary>
    public static void Initialize (string uid, Action<bool> callback)
    {
        UID = uid;
        if (Instance != null && Instance.mAetherAccount != null && UID != null && UID != string.Empty)
        {
            Instance.UpdateAetherIdentity();

        }
        if (callback != null) callback(Instance != null);
    }

    Aether.AetherAccount mAetherAccount;
    /// <summary>
    /// Recreates every tracking collection, so re-enabling drops queued requests and ready state.
    /// If the SDK already initialized, the service subscriptions that OnDisable removed are made
    /// again here.
    /// </summary>
    void OnEnable ()
    {
        preloadingList = new HashSet<string>();
        readyList = new HashSet<string>();
        startedList = new HashSet<string>();
        startWaitingList = new List<string>();
        pendingForPreload = new List<string>();
        pendingForStart = new List<string>();
        pendingOptData = new Dictionary<string, object>();
        loadedPlacementData = new Dictionary<string, object>();
        pendingStartOptData = new Dictionary<string, Dictionary<string, object>>();
        
        Aether.SDK.OnSDKInitialized += SDK_OnSDKInitialized;
        if (mediationReady)
        {
            Debug.Log("Re-initialize AdManager");

            auth = Aether.SDK.getService("auth") as Aether.AuthService;
            auth.OnAuthenticated += OnAuthenticated;
            auth.OnAuthenticationRenewed += OnAuthenticated;
            
            mediationReady = true;
            mediation = Aether.SDK.getService("mediation") as Aether.MediationService;
            mediation.DidFailToPreload += HandleDidFailToPreload;
            mediation.DidFailToInit += HandleDidFailToInit;
            mediation.DidPreload += HandleDidPreload;
            mediation.DidStop += HandleDidStop;
            mediation.DidStart += HandleDidStart;
            mediation.DidFailToStart += HandleDidFailToStart;
            mediation.DidConfirmReward += HandleDidConfirmReward;
            mediation.DidFailReward += HandleDidFailReward;
            mediation.DidChangeAvailability += HandleDidChangeAvailability;
        }
    }
    
    /// <summary>
    /// Mirrors OnEnable's subscriptions; the null checks cover a disable that happens before the
    /// services were fetched.
    /// </summary>
    void OnDisable ()
    {
        Aether.SDK.OnSDKInitialized -= SDK_OnSDKInitialized;
        
        if (mediation != null)
        {
            mediation.DidFailToPreload -= HandleDidFailToPreload;
            mediation.DidFailToInit -= HandleDidFailToInit;
            mediation.DidPreload -= HandleDidPreload;
            mediation.DidStop -= HandleDidStop;
            mediation.DidStart -= HandleDidStart;
            mediation.DidFailToStart -= HandleDidFailToStart;
            mediation.DidConfirmReward -= HandleDidConfirmReward;
            mediation.DidFailReward -= HandleDidFailReward;
            mediation.DidChangeAvailability -= HandleDidChangeAvailability;
        }

        if ( auth != null ) {
            auth.OnAuthenticated -= OnAuthenticated;
            auth.OnAuthenticationRenewed -= OnAuthenticated;
        }

    }
    /// <summary>
    /// Wraps extra, when given, as optData {"extra": extra}. With autoShow true the call goes
    /// through StartEvent, which preloads first if the ad isn't ready; with false it only preloads.
    /// </summary>
    public static void RequestAd(string placementId, bool autoShow = false, string extra=null)
    {
        Dictionary<string, object> optData = null;
        if (extra != null)
        {
            optData = new Dictionary<string, object>();
            optData.Add("extra", extra);
        }
        if (autoShow)
        {
            Instance.StartEvent(placementId, optData);
        }
        else
        {
            Instance.PreloadEvent(placementId, optData);
        }
    }
    public static bool IsAdReady(string placementId)
    {
        return Instance.IsPlacementAdReady(placementId);

    }

    /// <summary>
    /// Returns the data from the placement's last successful preload, or null if there is none or
    /// it isn't a Dictionary&lt;string, object&gt;.
    /// </summary>
    public static Dictionary<string, object> GetPlacementData(string placementId)
    {
        if (Instance.loadedPlacementData.ContainsKey(placementId))
        {
            return Instance.loadedPlacementData[placementId] as Dictionary<string, object>;
        }
        return null;
    }

    public static void ShowAd(string placementId)
    {
        Instance.StartEvent(placementId);
    }
    /// <summary>
    /// Also clears the stored placement data, through StopEvent.
    /// </summary>
    public static void HideAd(string placementId)
    {
        Instance.StopEvent(placementId);
    }
    
    /// <summary>
    /// Returns whether the placement id is in the ready list.
    /// </summary>
    public bool IsPlacementAdReady(string placementID)
    {
        // True from DidPreload or an availability-true event until the next PreloadEvent,
        // DidStart, DidFailToStart or availability-false event.
        Debug.Log("Aether IsPlacementAdReady: " + placementID + " - " + readyList.Contains(placementID));
        return readyList.Contains(placementID);
    }

    public void PreloadEvent(string placementID, Dictionary<string, object> optData = null)
    {
        Debug.Log("Aether PreloadEvent: " + placementID);
        // Before initialization, only queue: the ID is added once, and the newest optData replaces
        // any older one.
        if (!mediationReady)
        {
            Debug.Log("Aether PreloadEvent !mediationReady: " + placementID);
            if (!pendingForPreload.Contains(placementID))
            {
                pendingForPreload.Add(placementID);
            }
            if (optData != null)
            {
                pendingOptData.Remove(placementID);
                pendingOptData.Add(placementID, optData);
            }
            return;
        }
        if (preloadingList.Contains(placementID))
        {
            Debug.Log("Aether PreloadEvent already preloading: " + placementID);
        }
        else
        {
            preloadingList.Add(placementID);
        }
        Debug.Log("Aether PreloadEvent run: " + placementID);
        // Clearing ready means IsAdReady and StartEvent treat the placement as not loaded until
        // HandleDidPreload fires for this new request.
        if (readyList.Contains(placementID))
        {
            readyList.Remove(placementID);
        }
        { 
            // Reached even when a preload is already in flight for this ID.
            mediation.PreloadEvent(placementID, optData);
        }
    }
    
    public void StartEvent(string placementID)
    {
        StartEvent(placementID, null);
    }
    
    /// <summary>
    /// Example: StartEvent("a", opts) before init stores opts and queues "a". DoStart later calls
    /// StartEvent("a"); "a" isn't ready, so it goes on startWaitingList and is preloaded.
    /// HandleDidPreload marks it ready and calls StartEvent("a") again, which takes the stored opts
    /// and calls mediation.StartEvent.
    /// </summary>
    public void StartEvent(string placementID, Dictionary<string, object> optData)
    {
        Debug.Log("Aether StartEvent: " + placementID);
        // Stored before the readiness checks so the options reach the eventual start even when
        // this call is queued or detoured through a preload.
        if (optData != null)
        {
            pendingStartOptData[placementID] = optData;
        }
        if (!mediationReady)
        {
            Debug.Log("Aether StartEvent !mediationReady: " + placementID);

            if (!pendingForStart.Contains(placementID))
            {
                pendingForStart.Add(placementID);
            }
            return;
        }
        if (readyList.Contains(placementID))
        {
            Debug.Log("Aether StartEvent run : " + placementID);

            // Consumed here, so a later start without optData doesn't reuse these options.
            if (pendingStartOptData.ContainsKey(placementID))
            {
                optData = pendingStartOptData[placementID];
                pendingStartOptData.Remove(placementID);
            }
            mediation.StartEvent(placementID, optData);
        }
        else
        {
            // The waiting-list check stops repeated StartEvent calls from firing extra preloads
            // while one is pending.
            if (!startWaitingList.Contains(placementID))
            {
                Debug.Log("Aether StartEvent not ready and auto PreloadEvent: " + placementID);

                startWaitingList.Add(placementID);
                // The preload carries no optData; the start options stay in pendingStartOptData.
                PreloadEvent(placementID);
            }
        }
    }
    
    /// <summary>
    /// Drops placement data even before initialization. Only an ID tracked as started reaches
    /// mediation.StopEvent. Because it is removed from startedList first, a following HandleDidStop
    /// raises AdStopped but not AdClosed.
    /// </summary>
    public void StopEvent(string placementID)
    {
        loadedPlacementData.Remove(placementID);
        if (!mediationReady)
        {
            Debug.Log("Aether StopEvent !mediationReady: " + placementID);
            return;
        }
        Debug.Log("Aether StopEvent run: " + placementID);

        {
            if (startedList.Contains(placementID))
            {
                startedList.Remove(placementID);
                mediation.StopEvent(placementID);
            }
        }
    }


    /// <summary>
    /// Replays queued preloads in request order, passing and consuming any stored optData.
    /// mediationReady is already true here, so PreloadEvent sends each one instead of queueing it
    /// again, and the loop ends.
    /// </summary>
    void DoPreload()
    {
        while (pendingForPreload.Count != 0)
        {
            if (pendingOptData.ContainsKey(pendingForPreload[0]) )
            {
                PreloadEvent(pendingForPreload[0], pendingOptData[pendingForPreload[0]] as Dictionary<string, object>);
                pendingOptData.Remove(pendingForPreload[0]);
            }
            else
            {
                PreloadEvent(pendingForPreload[0]);
            }
            pendingForPreload.RemoveAt(0);
        }
    }

    /// <summary>
    /// Replays queued starts without optData; StartEvent picks up any options kept in
    /// pendingStartOptData.
    /// </summary>
    void DoStart()
    {
        while (pendingForStart.Count != 0)
        {
            StartEvent(pendingForStart[0]);
            pendingForStart.RemoveAt(0);
        }
    }


    /// <summary>
    /// Needs a known account. It falls back to the playerId from the saved credential when no UID
    /// was given, and links only a non-empty ID as a custom identity.
    /// </summary>
    void UpdateAetherIdentity()
    {
        if (mAetherAccount != null)
        {
            if (UID == null)
            {
                Dictionary<string, object> dict = GameLocalSaveManager.GetPlayerCredential();
                if (dict != null)
                {        
                    UID = dict["playerId"] as string;
                }
            }
            if (UID != null && UID != string.Empty)
            {
                auth = Aether.SDK.getService("auth") as Aether.AuthService;
                auth.LinkIdentity(new Aether.CustomIdentity( UID, null ));
            }
        }
    }

    /// <summary>
    /// Runs on first authentication and on each renewal, so the identity link is repeated every
    /// time. It records the account that UpdateAetherIdentity requires.
    /// </summary>
    void OnAuthenticated(object sender, AuthEventArgs args)
    {
        mAetherAccount = args.Account;
        if (UID == null)
        {
            Dictionary<string, object> dict = GameLocalSaveManager.GetPlayerCredential();
            if (dict != null)
            {
                UID = dict["playerId"] as string;
            }
        }
        UpdateAetherIdentity();
    }


    /// <summary>
    /// mediationReady is set before DoPreload and DoStart so the replayed calls go to mediation
    /// instead of back into the queues. Preloads are replayed before starts.
    /// </summary>
    private void SDK_OnSDKInitialized ()
    {
        Debug.Log("Aether SDK_OnSDKInitialized");

        auth = Aether.SDK.getService("auth") as Aether.AuthService;
        auth.OnAuthenticated += OnAuthenticated;
        auth.OnAuthenticationRenewed += OnAuthenticated;

        mediationReady = true;
        mediation = Aether.SDK.getService("mediation") as Aether.MediationService;
        mediation.DidFailToPreload += HandleDidFailToPreload;
        mediation.DidFailToInit += HandleDidFailToInit;
        mediation.DidPreload += HandleDidPreload;
        mediation.DidStop += HandleDidStop;
        mediation.DidStart += HandleDidStart;
        mediation.DidFailToStart += HandleDidFailToStart;
        mediation.DidConfirmReward += HandleDidConfirmReward;
        mediation.DidFailReward += HandleDidFailReward;
        mediation.DidChangeAvailability += HandleDidChangeAvailability;
        DoPreload();
        DoStart();

        if (onInitializedCallbeck != null)
        {
            onInitializedCallbeck();
        }
    }
    
    private void HandleDidFailReward(object sender, MediationErrorEventArgs e)
    {
        Debug.Log("Aether event HandleDidFailReward: "+ e.PlacementId);
        Delegate.SafeCall(AdRewardFail, e.PlacementId);
    }
    
    private void HandleDidConfirmReward(object sender, MediationEventArgs e)
    {
        Debug.Log("Aether event HandleDidConfirmReward: " + e.PlacementId);

        Delegate.SafeCall(AdRewardReceived, e.PlacementId);
    }
    
    /// <summary>
    /// Clears preloading and ready state, so the placement has to be preloaded again before another
    /// start can go straight through.
    /// </summary>
    private void HandleDidStart(object sender, MediationEventArgs e)
    {
        Debug.Log("Aether event HandleDidStart: " + e.PlacementId);

        if (!startedList.Contains( e.PlacementId ))
        {
            startedList.Add(e.PlacementId);
        }
        if (preloadingList.Contains( e.PlacementId))
        {
            preloadingList.Remove( e.PlacementId );
        }
        if (readyList.Contains( e.PlacementId))
        {
            readyList.Remove( e.PlacementId );
        }
        Delegate.SafeCall(AdStarted, e.PlacementId);
    }
    
    /// <summary>
    /// Raises AdClosed only for placements still tracked as started, and AdStopped for every stop
    /// event.
    /// </summary>
    private void HandleDidStop (object sender, MediationEventArgs e)
    {
        Debug.Log("Aether event HandleDidStop: " + e.PlacementId);

        if (startedList.Contains(e.PlacementId))
        {
            startedList.Remove(e.PlacementId);
            Delegate.SafeCall(AdClosed, e.PlacementId);
        }

        Delegate.SafeCall(AdStopped, e.PlacementId);
    }
    
    /// <summary>
    /// Replaces any older data for the placement. readyList is updated before the auto start so
    /// StartEvent sees the ad as ready and calls mediation instead of preloading again. AdLoaded is
    /// raised after that start call.
    /// </summary>
    private void HandleDidPreload (object sender, MediationEventArgs e)
    {
        Debug.Log("Aether event HandleDidPreload: " + e.PlacementId);
        Debug.Log(AetherJSON.Json.Serialize(e.Data));
        
        if (loadedPlacementData.ContainsKey(e.PlacementId))
        {
            loadedPlacementData.Remove(e.PlacementId);
        }
        loadedPlacementData.Add(e.PlacementId, e.Data);

        if (preloadingList.Contains(e.PlacementId))
        {
            preloadingList.Remove(e.PlacementId);
        } else
        {
            Debug.Log("Aether event HandleDidPreload !preloadingList.Contains: " + e.PlacementId );

        }

        if (!readyList.Contains(e.PlacementId))
        {
            readyList.Add(e.PlacementId);
        }

        if (startWaitingList.Contains(e.PlacementId))
        {
            startWaitingList.Remove(e.PlacementId);
            Debug.Log("Aether event HandleDidPreload auto start: " + e.PlacementId);
            StartEvent(e.PlacementId);
        }

        Delegate.SafeCall(AdLoaded, e.PlacementId);
    }
    
    private void HandleDidFailToInit (object sender, NetErrorEventArgs e)
    {
        Debug.Log("Aether event HandleDidFailToInit");
    }
    
    /// <summary>
    /// Leaves startWaitingList untouched; the placement has to be preloaded again before it can
    /// start.
    /// </summary>
    private void HandleDidFailToStart (object sender, MediationErrorEventArgs e)
    {
        if (preloadingList.Contains(e.PlacementId))
        {
            preloadingList.Remove(e.PlacementId);
        }
        if (readyList.Contains(e.PlacementId))
        {
            readyList.Remove(e.PlacementId);
        }
        Delegate.SafeCall(AdFailedToStart, e.PlacementId);
    }
    
    private void HandleDidFailToPreload (object sender, MediationErrorEventArgs e)
    {
        Debug.Log("Aether event HandleDidFailToPreload: " + e.PlacementId);
        if (preloadingList.Contains(e.PlacementId))
        {
            preloadingList.Remove(e.PlacementId);
        }
        // Without this, StartEvent would treat the ID as still waiting and never request a new
        // preload for it.
        startWaitingList.Remove(e.PlacementId);
        Delegate.SafeCall(AdFailedToLoad, e.PlacementId);
    }
    
    /// <summary>
    /// Keeps readyList in line with the mediation service's availability report; listeners get only
    /// the ID and can read the new state through IsAdReady.
    /// </summary>
    private void HandleDidChangeAvailability (object sender, MediationEventArgs e)
    {
        if (e.Availability)
        {
            if (!readyList.Contains(e.PlacementId))
            {
                readyList.Add(e.PlacementId);
            }
        }
        else
        {
            if (readyList.Contains(e.PlacementId))
            {
                readyList.Remove(e.PlacementId);
            }
        }

        Delegate.SafeCall(AdAvailabilityChanged, e.PlacementId);
    }
}
