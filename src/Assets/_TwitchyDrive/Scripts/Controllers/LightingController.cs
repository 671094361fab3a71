/*
 * Switches between five serialized lighting groups. Each static setter turns off the group set
 * last and turns on its own. lastGroup starts null, so groups already active in the scene stay on
 * until a setter activates them and a later setter replaces them. Calling the setter for the group
 * already shown returns at once. Awake must register the singleton before any setter runs, because
 * every setter reads the instance's fields.
 */
using UnityEngine;
using Twitchy;

public class LightingController : TwitchySingleton<LightingController>
{
    [SerializeField]
    GameObject signUpGroup;

    [SerializeField]
    GameObject mainMenuGroup;

    [SerializeField]
    GameObject selectCarGroup;

    [SerializeField]
    GameObject pvcPreviewGroup;

    [SerializeField]
    GameObject raceGroup;

    /// <summary>
    /// Null until the first setter runs, so that first call only turns a group on.
    /// </summary>
    GameObject lastGroup;

    void Awake() {
        EstablishTwitchySingleton(this);
    }

    /// <summary>
    /// Public wrapper over the inherited instance, for callers outside the class.
    /// </summary>
    public static LightingController Instance {
        get {
            return LightingController.instance;
        }
    }
    public static void SetSignUp() {
        // This early return stops a repeat call from switching the same group off and straight
        // back on.
        if(LightingController.instance.lastGroup == LightingController.instance.signUpGroup) { return; }
        if(LightingController.instance.lastGroup != null) {
            LightingController.instance.lastGroup.gameObject.SetActive(false);
        }
        LightingController.instance.signUpGroup.gameObject.SetActive(true);
        // Recording the group here is what lets the next setter find it and turn it off.
        LightingController.instance.lastGroup = LightingController.instance.signUpGroup;
    }

    public static void SetMainMenu() {
        if (LightingController.instance.lastGroup == LightingController.instance.mainMenuGroup) { return; }
        if (LightingController.instance.lastGroup != null) {
            LightingController.instance.lastGroup.gameObject.SetActive(false);
        }
        LightingController.instance.mainMenuGroup.gameObject.SetActive(true);
        LightingController.instance.lastGroup = LightingController.instance.mainMenuGroup;
    }

    public static void SetSelectCar() {
        if (LightingController.instance.lastGroup == LightingController.instance.selectCarGroup) { return; }
        if (LightingController.instance.lastGroup != null) {
            LightingController.instance.lastGroup.gameObject.SetActive(false);
        }
        LightingController.instance.selectCarGroup.gameObject.SetActive(true);
        LightingController.instance.lastGroup = LightingController.instance.selectCarGroup;
    }

    public static void SetPvcPreview() {
        if (LightingController.instance.lastGroup == LightingController.instance.pvcPreviewGroup) { return; }
        if (LightingController.instance.lastGroup != null) {
            LightingController.instance.lastGroup.gameObject.SetActive(false);
        }
        LightingController.instance.pvcPreviewGroup.gameObject.SetActive(true);
        LightingController.instance.lastGroup = LightingController.instance.pvcPreviewGroup;
    }

    public static void SetRace() {
        if (LightingController.instance.lastGroup == LightingController.instance.raceGroup) { return; }
        if (LightingController.instance.lastGroup != null) {
            LightingController.instance.lastGroup.gameObject.SetActive(false);
        }
        LightingController.instance.raceGroup.gameObject.SetActive(true);
        LightingController.instance.lastGroup = LightingController.instance.raceGroup;
    }
}
