/*
 * Loads JSON text assets from Resources in Awake and keeps them parsed as nested dictionaries for
 * static lookup. Each loader reads the asset named in a serialized field, so renaming an asset
 * means changing that field. Acts and events also get an extra entry holding their keys sorted by
 * each entry's ORDER value, built by extractOrder. The static getters read the instance fields, so
 * Awake must have run first. GetListData instead loads and parses its asset on every call.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;


public class JsonManager : Twitchy.TwitchySingleton<JsonManager>
{
    [SerializeField] protected string popupDataTxtFile = "PopupData";
    [SerializeField] protected string actDataTxtFile = "ActData";
    [SerializeField] protected string eventDataTxtFile = "EventData";
    [SerializeField] protected string dialogDataTxtFile = "DialogData";
    [SerializeField] protected string raceDialogPairingDataTxtFile = "RaceDialogPairingData";

    protected Dictionary<string, Dictionary<string, object>> popups;   //popups List
    protected Dictionary<string, object> acts;       //acts list
    protected Dictionary<string, object> events;     //events
    protected Dictionary<string, object> dialogs;     //dialogs
    protected Dictionary<string, object> raceDialogPairings;     //race dialog pairings

    /// <summary>
    /// Puts each key at slot ORDER minus one and counts entries without ORDER in _noOrderNum, whose
    /// slots stay null. For example, A with ORDER 2 and B with ORDER 1 give ["B","A"]. ORDER must
    /// lie between 1 and the entry count, or the array write throws. On a duplicate ORDER, the key
    /// enumerated later overwrites the earlier one. Every value must be a JSON object for the cast
    /// to succeed.
    /// </summary>
    protected void extractOrder(Dictionary<string, object> _itemsDict, out string[] _order, out int _noOrderNum)
    {
        _order = new string[_itemsDict.Count];      //create a new array of elements
        _noOrderNum = 0;
        foreach (KeyValuePair<string, object> item in _itemsDict)       //save in a new array the Order
        {
            Dictionary<string, object> tempDict = (Dictionary<string, object>)_itemsDict[item.Key];      //get a dictionary of the data.
            if (tempDict.ContainsKey("ORDER"))
                _order[System.Convert.ToInt32(tempDict["ORDER"]) - 1] = item.Key.ToString();   //Save at position the order data.
            else
                _noOrderNum++;
        }
    }

    protected void loadPopupData()
    {
        TextAsset file = Resources.Load(popupDataTxtFile, typeof(TextAsset)) as TextAsset;
        // The dictionary is rebuilt on each call, so a reload replaces the popups rather than
        // merging them. Every top-level value must be an object, or the cast throws.
        popups = new Dictionary<string, Dictionary<string, object>>();
        Dictionary<string, object> tempDict = (Dictionary<string, object>)Json.Deserialize(file.text);
        foreach (KeyValuePair<string, object> item in tempDict)
        {
            Dictionary<string, object> tempDictDeep = (Dictionary<string, object>)item.Value;
            popups.Add(item.Key, tempDictDeep);
        }
    }

    protected void loadActData()
    {
        TextAsset file = Resources.Load(actDataTxtFile, typeof(TextAsset)) as TextAsset;           //Load Act Data
        Dictionary<string, object> tempDict = (Dictionary<string, object>)Json.Deserialize(file.text);      //Get in dictionary
        string[] order;
        int total;
        extractOrder(tempDict, out order, out total);   //Extract the order and store in array
        // The order array is stored in the same dictionary as the acts, so code that iterates the
        // acts meets one entry whose value is a string array, not a dictionary.
        tempDict.Add("ACTS_ORDER", order);                               //Adds the array to the dictionary
        this.acts = tempDict;
    }

    protected void loadEventData()
    {
        TextAsset file = Resources.Load(eventDataTxtFile, typeof(TextAsset)) as TextAsset;           //Load Event Data
        Dictionary<string, object> tempDict = (Dictionary<string, object>)Json.Deserialize(file.text);      //Get in dictionary
        string[] order;
        int total;
        extractOrder(tempDict, out order, out total);   //Extract the order and store in array
        // As with acts, EVENTS_ORDER sits beside the event entries and holds a string array.
        tempDict.Add("EVENTS_ORDER", order);                               //Adds the array to the dictionary
        this.events = tempDict;
    }

    /// <summary>
    /// Dialogs and race pairings are kept exactly as parsed, with no order entry; the getters later
    /// read their values as lists.
    /// </summary>
    protected void loadDialogData() {
        TextAsset file = Resources.Load(dialogDataTxtFile, typeof(TextAsset)) as TextAsset;           //Load Dialog Data
        this.dialogs = (Dictionary<string, object>)Json.Deserialize(file.text);      //Get in dictionary
    }

    protected void loadRaceDialogPairingData() {
        TextAsset file = Resources.Load(raceDialogPairingDataTxtFile, typeof(TextAsset)) as TextAsset;           //Load Race Dialog Pairing Data
        this.raceDialogPairings = (Dictionary<string, object>)Json.Deserialize(file.text);      //Get in dictionary
    }

    /// <summary>
    /// No loader reads another's result, so the order among the five loads does not matter.
    /// </summary>
    protected void Awake()
    {
        EstablishTwitchySingleton(this);
        loadPopupData();
        loadActData();
        loadEventData();
        loadDialogData();
        loadRaceDialogPairingData();
    }

    //get popup by id
    public static Dictionary<string, object> GetPopupData(PopupController.PopupIDEnum _popup) {
        // The key is the name from GetName in upper case, so the JSON keys must be upper case to
        // match. An unknown id returns null.
        if (JsonManager.instance.popups.ContainsKey(_popup.GetName().ToUpper())) {
            return JsonManager.instance.popups[_popup.GetName().ToUpper()];
        }
        else {
            return null;
        }
    }

    /// <summary>
    /// Returns the stored dictionary itself, so any change a caller makes is seen by every later
    /// caller.
    /// </summary>
    public static Dictionary<string, object> GetActData() {
        return JsonManager.instance.acts;
    }

    public static Dictionary<string, object> GetEventData() {
        return JsonManager.instance.events;
    }

    /// <summary>
    /// The asset is read on every call with no caching, and its root must be a JSON array for the
    /// cast to List to succeed.
    /// </summary>
    public static List<object> GetListData(string jsonName) {
        TextAsset file = Resources.Load(jsonName, typeof(TextAsset)) as TextAsset;
        List<object> levels = (List<object>)Json.Deserialize(file.text);
        return levels;
    }

    /// <summary>
    /// An unknown race id returns null, and a known id whose value is not a JSON array makes the
    /// cast throw.
    /// </summary>
    public static List<object> GetRaceDialogData(string _raceID) {
        if (instance.raceDialogPairings.ContainsKey(_raceID)) {
            List<object> temp = (List<object>)instance.raceDialogPairings[_raceID];
            return temp;
        }
        return null;
    }

    /// <summary>
    /// Works the same way as GetRaceDialogData, but looks the id up in the dialog data.
    /// </summary>
    public static List<object> GetDialogData(string _dialogID) {
        if (instance.dialogs.ContainsKey(_dialogID)) {
            List<object> temp = (List<object>)instance.dialogs[_dialogID];
            return temp;
        }
        return null;
    }
}
