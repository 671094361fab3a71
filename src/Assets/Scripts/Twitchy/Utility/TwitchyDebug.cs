/*
 * Provides an on-screen IMGUI debug overlay, plus static logging and data-display entry points
 * that do nothing until an instance has run Awake. Log wraps text in a rich-text color tag and,
 * while the object is active and showConsoleDebug is on, appends it to lines. UpdateLog then trims
 * the oldest entries and rebuilds debugText with the newest line first. OnGUI draws a lone Debug
 * button, a menu, or one of three windows chosen by showWindowType. Opening a window shows
 * untouchablePlane and its Close buttons hide it again. The list and dictionary calls are
 * forwarded to dictionaryDisplayer, whose collection the Dictionary window draws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TwitchyDebug : MonoBehaviour {

    [SerializeField]
    protected GameObject untouchablePlane;

    /// <summary>
    /// Replaced in Awake by a full-screen rect. Each window call stores back the rect that
    /// GUILayout.Window returns, so all three windows share it.
    /// </summary>
    public Rect windowRect = new Rect(20, 20, 120, 50);

    /// <summary>
    /// Shared by all three windows, so a scroll offset carries over when switching between them.
    /// </summary>
    public Vector2 windowScrollPos = Vector2.zero;

    [SerializeField]
    protected int maxLineNum;

    [SerializeField]
    protected DictionaryDisplayer dictionaryDisplayer;

    [SerializeField]
    protected bool showConsoleDebug = false;

    [SerializeField]
    protected bool showScreenDebug = false;

    protected List<string> lines = new List<string>();

    protected string debugText;

    protected static TwitchyDebug instance = null;

    // debug window

    private bool debugMenu = false;

    private bool showDict = false;

    private int showWindowType = 0;	// 0: Nothing , 1: Logs , 2: Test , 3: Dictionary

    public static TwitchyDebug Instance {
        get {
            return instance;
        }
    }

    /// <summary>
    /// Only the first instance to wake becomes the static target of Log and the other static calls.
    /// </summary>
    private void Awake() {
        if(instance == null) {
            instance = this;
        }
        windowRect = new Rect(0, 0, (float)Screen.width, (float)Screen.height);
    }

    /// <summary>
    /// Keeps at most maxLineNum lines by dropping the oldest: with maxLineNum 3 and 4 lines, one is
    /// removed. debugText is then rebuilt with the newest line at the top.
    /// </summary>
    private void UpdateLog() {
        if (lines.Count >= maxLineNum) {
            int removeNum = lines.Count - maxLineNum;
            lines.RemoveRange(0, removeNum);
        }

        debugText = string.Empty;

        for (int i = lines.Count - 1; i >= 0; i--) {
            debugText += lines[i] + "\n";
        }
    }

    public static void Log(string text) {
        Log(text, Color.white, false);
    }

    public static void LogError(string error) {
        Log(error, Color.red, true);
    }

    /// <summary>
    /// Each Color32 byte becomes two hex digits, so Color.red gives #FF0000. Lines are dropped, not
    /// queued, while the object is inactive or showConsoleDebug is off.
    /// </summary>
    public static void Log(string text, Color32 color, bool error = false) {
        if(instance == null) {
            return;
        }

        string hex = "#" + color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");

        string content = "<color=" + hex + ">" + text + "</color>";

        if(instance.gameObject.activeSelf && instance.showConsoleDebug) {
            instance.lines.Add(content);
            instance.UpdateLog();
        }
    }

    /// <summary>
    /// This and the following forwarders silently do nothing when no instance exists.
    /// </summary>
    public static void UpdateList(string listName, IList list) {
        if (instance == null)
        {
            return;
        }
        instance.dictionaryDisplayer.UpdateList(listName, list);
    }

    public static void RemoveList(string listName) {
        if (instance == null)
        {
            return;
        }
        instance.dictionaryDisplayer.RemoveList(listName);
    }

    public static void UpdateDictionary(string dictName, IDictionary dictionary)
    {
        if (instance == null)
        {
            return;
        }
        instance.dictionaryDisplayer.UpdateDictionary(dictName, dictionary);
    }

    public static void RemoveDictionary(string dictName) {
        if (instance == null)
        {
            return;
        }
        instance.dictionaryDisplayer.RemoveDictionary(dictName);
    }

    public static void ClearDictionary() {
        if (instance == null)
        {
            return;
        }
        instance.dictionaryDisplayer.ClearDictionary();
    }

    private void DoLogWindow(int windowID) {
        windowScrollPos = GUILayout.BeginScrollView(windowScrollPos);
        GUILayout.Label(debugText);
        GUILayout.EndScrollView();

        GUILayout.BeginHorizontal();

        // Saves the text as currently shown, newest line first.
        if (GUILayout.Button("Save Log", GUILayout.Height(40))) {
            GameLocalSaveManager.SaveDebugLog(debugText);
        }

        if (GUILayout.Button("Clear", GUILayout.Height(40))) {
            lines.Clear();
            UpdateLog();
        }

        // Closing from the log window also collapses the menu back to the single Debug button.
        if (GUILayout.Button("Close", GUILayout.Height(40))) {
            debugMenu = false;
            UpdateLog();
            untouchablePlane.SetActive(false);
            showWindowType = 0;
        }

        GUILayout.EndHorizontal();
    }

    private void DoTestWindow (int windowId) {

        windowScrollPos = GUILayout.BeginScrollView(windowScrollPos);

        string btnText = GameDataManager.SystemSettingManager.FunctionTest ? "Func Test On" : "Func Test Off";

        GUILayout.BeginHorizontal();

        if (GUILayout.Button(btnText, GUILayout.Height(40))) {
            GameDataManager.SystemSettingManager.FunctionTest = !GameDataManager.SystemSettingManager.FunctionTest;
        }

        // The TestValue toggle is drawn only while FunctionTest is on.
        if (GameDataManager.SystemSettingManager.FunctionTest) {
            btnText = GameDataManager.SystemSettingManager.TestValue ? "Value On" : "Value Off";

            if (GUILayout.Button(btnText, GUILayout.Height(40))) {
                GameDataManager.SystemSettingManager.TestValue = !GameDataManager.SystemSettingManager.TestValue;
            }
        }

        GUILayout.EndHorizontal();

        if (GUILayout.Button("Skip Tut", GUILayout.Height(40))) {
            GameLocalSaveManager.SaveTutorialStep((int)EnumTutorialStep.SkipAll);
            showWindowType = 0;
            debugMenu = false;
            untouchablePlane.SetActive(false);
        }

        if (GUILayout.Button("Log Views", GUILayout.Height(40))) {
            MainUIController.Instance.LogCurrentView();
            untouchablePlane.SetActive(false);
        }

        if (GUILayout.Button("Win", GUILayout.Height(40))) {
            RaceManager.DebugWin(true, 3);
            showWindowType = 0;
            debugMenu = false;
            UpdateLog();
            untouchablePlane.SetActive(false);
        }

        if (GUILayout.Button("Lost", GUILayout.Height(40))) {
            RaceManager.DebugWin(false, 0);
            showWindowType = 0;
            debugMenu = false;
            UpdateLog();
            untouchablePlane.SetActive(false);
        }

        GUILayout.EndScrollView();

        // Unlike Skip Tut, Win and Lost, this Close leaves debugMenu set, so the menu list
        // reappears.
        if (GUILayout.Button("Close", GUILayout.Height(40))) {
            untouchablePlane.SetActive(false);
            showWindowType = 0;
        }
    }

    private void DoDictWindow(int windowId)
    {
        windowScrollPos = GUILayout.BeginScrollView(windowScrollPos);

        Dictionary<string, IDictionary> dictCollection = dictionaryDisplayer.DictionaryCollection;
        if (dictCollection != null)
        {
            foreach (KeyValuePair<string, IDictionary> kvp in dictCollection)
            {
                GUITools.DrawDictionary(kvp.Key, kvp.Value, false);
            }
        }

        GUILayout.EndScrollView();

        GUILayout.BeginHorizontal();

        if (GUILayout.Button("Clear", GUILayout.Height(40)))
        {
            dictionaryDisplayer.ClearDictionary();
        }

        if (GUILayout.Button("Close", GUILayout.Height(40)))
        {
            untouchablePlane.SetActive(false);
            showWindowType = 0;
        }

        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Runs as a small state machine. With debugMenu false only the Debug button is shown. With it
    /// true, showWindowType 0 shows the menu, and 1 to 3 draw the Log, Test or Dictionary window,
    /// all under window id 0.
    /// </summary>
    private void OnGUI() {
        if (!debugMenu) {
            if (GUILayout.Button("Debug", GUILayout.Width(100), GUILayout.Height(40))) {
                debugMenu = true;
                UpdateLog();
            }
        } else if (showWindowType == 0) {
            if (GUILayout.Button("Close", GUILayout.Height(40))) {
                debugMenu = false;
            }

            if (GUILayout.Button("Log", GUILayout.Height(40))) {
                showWindowType = 1;
                untouchablePlane.SetActive(true);
            }

            if (GUILayout.Button("Test Funcions", GUILayout.Height(40))) {
                showWindowType = 2;
                untouchablePlane.SetActive(true);
            }

            if (GUILayout.Button("Dictionary", GUILayout.Height(40)))
            {
                showWindowType = 3;
                untouchablePlane.SetActive(true);
            }
        }
        else if (showWindowType == 1) {
            windowRect = GUILayout.Window(0, windowRect, DoLogWindow, "Log");
        } else if (showWindowType == 2) {
            windowRect = GUILayout.Window(0, windowRect, DoTestWindow, "Test Funcions");
        }
        else if (showWindowType == 3)
        {
            windowRect = GUILayout.Window(0, windowRect, DoDictWindow, "Dictionary");
        }
    }

    void OnInjectionDetected() {
        Log("OnInjectionDetected");
    }
}
