/*
 * Singleton that reads language tables from CSV text whose rows split on separator and keeps the
 * current language's strings in a static dictionary. Set loads the metadata, whose KEY row lists
 * the known language codes, picks a default on first run and assigns Language. Language saves the
 * choice to PlayerPrefs, loads that file and raises onLocalize once loading finishes if the
 * language changed. Get and Exists read the static table, so they find nothing until a load has
 * run.
 */
using System.Collections.Generic;
using Twitchy.Iterators;
using UnityEngine;
namespace Twitchy.Localization{
	public class TwitchyLocalizeBase : TwitchySingleton<TwitchyLocalizeBase> {

		public static bool localizationHasBeenSet = false;

		[SerializeField]
		protected string defaultLanguageKey = "ZH-HK";
		[SerializeField]
		protected bool ignoreCase = true;
		[SerializeField]
		protected char separator = '@';
		[SerializeField]
		protected char newLineChar = '»';

		private static string languagesFolder = "Localization/";
		/// <summary>
		/// Passes the text loaded for the languages file to the callback, or does nothing without
		/// one; overrides can supply the text another way.
		/// </summary>
		protected virtual void GetLanguageMetaDataCSV(System.Action<string> _callbackWithCSV){
			if (_callbackWithCSV != null) {
				_callbackWithCSV(GameDataManager.LoadBuildInData (languagesFolder + "languages"));
			}
		}
		protected virtual void GetLanguageCSV(string _langaugeKey, System.Action<string> _callbackWithCSV){
			if (_callbackWithCSV != null) {
				_callbackWithCSV(GameDataManager.LoadBuildInData (languagesFolder + _langaugeKey));
			}
		}
		public static Dictionary<string, string> LanguageDict{
			get{ return languageDict; }
		}

		/// <summary>
		/// Clears the table first, so keys missing from the new file disappear. Only the first two
		/// fields count, the first occurrence of a key wins and lines with fewer fields are
		/// skipped; newLineChar in a value becomes a real line break.
		/// </summary>
		protected virtual void loadLanguage(string languageKey, System.Action _callback = null){
			instance.GetLanguageCSV (languageKey, (csv) => {					
				languageDict.Clear ();
                // Splits on '\n' only, so a file with CRLF endings leaves a trailing '\r' on each
                // value.
                string[] strings = csv.Split("\n"[0]);

				for(int i=0; i < strings.Length; i++) {
					string[] row = strings[i].Split(separator);
					if(row.Length >= 2) {
						string stringKey = row[0];
						if (ignoreCase) {
							stringKey = stringKey.ToUpper ();
						}
						if (!languageDict.ContainsKey (stringKey)) {							
							languageDict.Add (stringKey, row[1].Replace(newLineChar, '\n'));
						}
					}
				}
				if (_callback != null) {
					_callback ();
				}
			});
		}			

		/// <summary>
		/// Each line maps its first field to the rest; the shift and resize drop the key from the
		/// array. E.g. "KEY@EN@JA" gives KEY → [EN, JA]. A line with no separator gives an empty
		/// array, and a repeated key keeps the last.
		/// </summary>
		protected virtual void setMetaData(System.Action _callback = null){
			languagesMetaData = new Dictionary<string, string[]> ();
			instance.GetLanguageMetaDataCSV((csv) => {				
				string[] strings = csv.Split("\n"[0]);  
				for(int i=0; i < strings.Length; i++) {
					string[] row = strings[i].Split(separator);
					string key = row[0];
					System.Array.Copy(row, 1, row, 0, row.Length-1);
					System.Array.Resize(ref row, row.Length - 1);   
					languagesMetaData[key] = row;
				}
				if (_callback != null) {
					_callback ();
				}
			});
		}

		/// <summary>
		/// Language is assigned only after metadata arrives, since its setter reads KnownLanguages
		/// from it.
		/// </summary>
		protected override void Set() {
			instance.setMetaData(()=>{				
				CheckLanguage();
				Language = PlayerPrefs.GetString("Language", defaultLanguageKey);
            });
		}

		protected virtual void Awake () {
			EstablishTwitchySingleton (this);
			ReportSet ();
		}

		/// <summary>
		/// Only when no Language preference is stored: maps the system language to a code, uses the
		/// first known language if that code isn't listed or ZH-HK when at most one is known, and
		/// saves the choice for Set to read back.
		/// </summary>
		private void CheckLanguage(){			
			string tmpLanguage = PlayerPrefs.GetString("Language", string.Empty);
			if (Util.IsNullOrEmpty(tmpLanguage)) {
				List<string> tmpKnowLanguageList = new List<string> (DynamicLocalizer.KnownLanguages);
				Debug.Log ("KnownLanguages:" + DynamicLocalizer.KnownLanguages.Length);
				if (tmpKnowLanguageList.Count > 1) {					
					string tmpSystemLanguageString = Util.GetName (Application.systemLanguage);
					if (tmpSystemLanguageString == "Chinese" || tmpSystemLanguageString == "ChineseTraditional") {
						defaultLanguageKey = "ZH-HK";
					} else if (tmpSystemLanguageString == "ChineseSimplified") {
						defaultLanguageKey = "ZH-CN";
					} else if (tmpSystemLanguageString == "Japanese") {
						defaultLanguageKey = "JA";
					} else if (tmpSystemLanguageString == "Korean") {
						defaultLanguageKey = "KR";
					} else if (tmpSystemLanguageString == "Indonesian") {
						defaultLanguageKey = "ID";
					} else {
						defaultLanguageKey = "EN";
					}
					if (!tmpKnowLanguageList.Contains (defaultLanguageKey)) {
						defaultLanguageKey = tmpKnowLanguageList [0];
					}
				} else {
					defaultLanguageKey = "ZH-HK";
				}				
				tmpLanguage = defaultLanguageKey;
				PlayerPrefs.SetString ("Language", defaultLanguageKey);
			}
		}

		/// <summary>
		/// Falls back to the default key if the current language is not known, and raises
		/// onLocalize after every reload.
		/// </summary>
		public static void ReloadLanguage(){
			List<string> tmpKnowLanguageList = new List<string> (KnownLanguages);
			if (!tmpKnowLanguageList.Contains (language)) {
				language = instance.defaultLanguageKey;
			}
			instance.loadLanguage(language, ()=>{
				if (TwitchyLocalizeBase.onLocalize != null) {
					TwitchyLocalizeBase.onLocalize ();
				}
            });
		}

		private static string language;
		public static string Language {
			get { return language; }
			// An unknown value falls back to the default key without saving; the table reloads
			// even when nothing changed, but onLocalize fires only on a change.
			set {
				var oldLanguage = language;
				if (StringCollection.IsStringElement(KnownLanguages, value)){
					language = value;
					PlayerPrefs.SetString("Language", language);
				}else {
					language = instance.defaultLanguageKey;
				}
				instance.loadLanguage(language, ()=>{
					if (oldLanguage != language && TwitchyLocalizeBase.onLocalize != null) {
						TwitchyLocalizeBase.onLocalize();
					}
                });
			}
		}

		private static Dictionary<string, string[]> languagesMetaData = new Dictionary<string, string[]>();
		private static Dictionary<string,string> languageDict = new Dictionary<string, string>();
		public static System.Action onLocalize;
		private static System.Action aut;
		/// <summary>
		/// Throws until setMetaData has produced a KEY row.
		/// </summary>
		public static string[] KnownLanguages{
			get { return languagesMetaData["KEY"]; }
		}

		/// <summary>
		/// Upper-cases the key when ignoreCase is on, matching how loadLanguage stored keys; an
		/// unknown key gives an empty string.
		/// </summary>
		public static string Get( string _stringKey ){
			string stringKey = _stringKey;
			if (instance.ignoreCase) {
				stringKey = stringKey.ToUpper ();
			}
			if (languageDict.ContainsKey(stringKey)) {
				return languageDict[stringKey];
			}
			return string.Empty;
		}

		public static bool Exists( string _stringKey ){
			string stringKey = _stringKey;
			if (instance.ignoreCase) {
				stringKey = stringKey.ToUpper ();
			}
			return languageDict.ContainsKey (stringKey);
		}

	}


}
