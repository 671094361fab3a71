/*
 * Registers itself as the Twitchy singleton in Awake and holds a dev key string; Start does
 * nothing.
 */
using UnityEngine;
using Twitchy;

public class AppsFlyerManager : TwitchySingleton<AppsFlyerManager> {
    private string DEV_KEY = "YOUR_APPSFLYER_DEV_KEY";

    protected void Awake() { // Awake is called first 
        EstablishTwitchySingleton(this);
    }

    void Start () {
    }

}
