/*
 * Keeps a registry of Text and Image components with the key string or sprite list each was
 * localized with, so that HandleLanguageChange can redraw them after a language switch. The base
 * exists and get treat every key as present and return it unchanged; subclasses override them to
 * look up real translations. getPreprocess resolves a single key, or a '|'-separated mix of keys
 * and literal pieces, through those two methods. The static API routes everything through the
 * singleton instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Twitchy.Localization {
	public class TwitchyDynamicLocalizer : TwitchySingleton<TwitchyDynamicLocalizer> {
		
		[SerializeField]
		protected string imageLocalizeKey = "IMAGE_KEY";

		[SerializeField]
		protected bool isAllKeyUpperCase = true;

        protected Dictionary<Text, string> textKeys = new Dictionary<Text, string>();
        protected Dictionary<Image, List<Sprite>> images = new Dictionary<Image, List<Sprite>>();

		protected virtual bool exists (string _key) {
			return true;
		}

		protected virtual string get (string _key) {
			return _key;
		}

		/// <summary>
		/// Each piece is uppercased when the singleton's isAllKeyUpperCase is set, translated if
		/// exists accepts it, and otherwise kept as written. Example: if only SCORE exists,
		/// "score|: 10" gives get("SCORE") followed by ": 10". An empty combined result falls back
		/// to the raw input.
		/// </summary>
		protected virtual string getPreprocess (string _keysAndSubstrings) {
			if (_keysAndSubstrings.Contains("|")) {
				string[] splits = _keysAndSubstrings.Split('|');
				string combinedKey = string.Empty;
				for (int i = 0; i < splits.Length; i++) {
					string keyUpper = splits[i];
					if (TwitchyDynamicLocalizer.instance.isAllKeyUpperCase) {
						keyUpper = splits[i].ToUpper();
					}
					if (this.exists(keyUpper)) {
						combinedKey += get(keyUpper);
					} else {
						combinedKey += splits[i];
					}
				}
				if (string.IsNullOrEmpty(combinedKey)) {
					return _keysAndSubstrings;
				} else {
					return combinedKey;
				}
			} else {
				if (TwitchyDynamicLocalizer.instance.isAllKeyUpperCase) {
					_keysAndSubstrings = _keysAndSubstrings.ToUpper();
				}
				return get(_keysAndSubstrings);
			}
		}

		protected virtual void autoLocalize (Text textDisplay, string _keysAndSubstrings) {
            if (textKeys.ContainsKey(textDisplay)) {
                textKeys[textDisplay] = _keysAndSubstrings;
            } else {
			    textKeys.Add(textDisplay, _keysAndSubstrings);
            }
			textDisplay.text = getPreprocess(_keysAndSubstrings);
		}

		/// <summary>
		/// get(imageLocalizeKey) must return an integer string, which becomes the sprite index. The
		/// sprite is left unchanged when that index is past the end of the list.
		/// </summary>
		protected virtual void autoLocalizeImage (Image _imageDisplay, List<Sprite> _sprites) {
            if (images.ContainsKey(_imageDisplay)) {
                images[_imageDisplay] = _sprites;
            } else {
                images.Add(_imageDisplay, _sprites);
            }
            if (_sprites.Count > Convert.ToInt32(get(imageLocalizeKey))) {
                _imageDisplay.sprite = _sprites[Convert.ToInt32(get(imageLocalizeKey))];
            }
		}

        /// <summary>
        /// Removes only entries whose Text was destroyed. Matches are collected first because a
        /// Dictionary cannot be modified while it is being enumerated.
        /// </summary>
        protected void clearTexts()
        {
            List<Text> texts = new List<Text>();

            foreach (KeyValuePair<Text, string> kvp in textKeys) {
                if (kvp.Key == null) {
                    texts.Add(kvp.Key);
                }
            }

            for (int i = 0; i < texts.Count; i++) {
                textKeys.Remove(texts[i]);
            }
        }

        protected void clearImages()
        {
            List<Image> imgs = new List<Image>();

            foreach (KeyValuePair<Image, List<Sprite>> kvp in images) {
                if (kvp.Key == null) {
                    imgs.Add(kvp.Key);
                }
            }

            for (int i = 0; i < imgs.Count; i++) {
                images.Remove(imgs[i]);
            }
        }

		/// <summary>
		/// Active entries are re-resolved. Destroyed or inactive ones are unregistered and will not
		/// update on later changes. An out-of-range image index falls back to sprite 0, e.g. index
		/// 2 with two sprites shows sprite 0.
		/// </summary>
		protected virtual void HandleLanguageChange() {
			List<Text> texts = new List<Text>();
            foreach (KeyValuePair<Text, string> kvp in textKeys) {
                if (kvp.Key != null && kvp.Key.gameObject.activeInHierarchy) {
					kvp.Key.text = getPreprocess(kvp.Value);
                } else {
                    texts.Add(kvp.Key);
				}
            }
            for (int i = 0; i < texts.Count; i++) {
                textKeys.Remove(texts[i]);
            }

            List<Image> imgs = new List<Image>();
            foreach (KeyValuePair<Image, List<Sprite>> kvp in images) {
                if (kvp.Key != null && kvp.Key.gameObject.activeInHierarchy) {
                    int displayIdx = Convert.ToInt32(get(imageLocalizeKey));
                    if (displayIdx >= kvp.Value.Count) {
                        displayIdx = 0;
                    }
                    kvp.Key.sprite = kvp.Value[displayIdx];
                } else {
                    imgs.Add(kvp.Key);
                }
            }
            for (int i = 0; i < imgs.Count; i++) {
                images.Remove(imgs[i]);
            }
		}

        protected virtual void Awake() {
            EstablishTwitchySingleton(this);
            ReportSet();
		}

        public static bool Exists(string key)
		{
			return instance.exists(key);
		}

        /// <summary>
        /// Without an instance the key is returned as is, neither split nor uppercased.
        /// </summary>
        public static string Get (string key) {
            if (instance != null) {
			    return instance.getPreprocess(key);
		    } else {
			    return key;
            }
		}

		/// <summary>
		/// The indexer adds or replaces the registration. The text is set even when no instance
		/// exists, but it is then not tracked.
		/// </summary>
		public static void AutoLocalize(Text textDisplay, string keysAndSubstrings)
        {
			if (instance != null) {
				instance.textKeys[textDisplay] = keysAndSubstrings;
			}
			textDisplay.text = Get(keysAndSubstrings);
		}

        /// <summary>
        /// Unlike autoLocalizeImage, the key goes through Get here, so it is split and uppercased
        /// before lookup.
        /// </summary>
        public static void AutoLocalizeImage(Image imageDisplay, List<Sprite> sprites) {
            instance.images[imageDisplay] = sprites;
            int localizeValue = Convert.ToInt32(Get(instance.imageLocalizeKey));
            if (sprites.Count > localizeValue) {
                imageDisplay.sprite = sprites[localizeValue];
            }
        }

        /// <summary>
        /// Only stops future refreshes; the text currently shown stays.
        /// </summary>
        public static void StopAutoLocalize(Text textDisplay) {
            instance.textKeys.Remove(textDisplay);
        }

        public static void StopAutoLocalizeImage(Image imageDisplay) {
            instance.images.Remove(imageDisplay);
        }

        /// <summary>
        /// Drops only entries for destroyed components; live registrations remain.
        /// </summary>
        public static void Clear() {
            instance.clearTexts();
            instance.clearImages();
        }
	}
}
