using System;
using System.Collections.Generic;
using UnityEngine;
using Steamworks;
using BansheeGz.BGDatabase;

public class LocalizationController : MonoBehaviour {
    /// <summary>
    /// Set by the first instance to reach Awake; any later instance destroys its own GameObject.
    /// </summary>
    public static LocalizationController I; // Singleton
    
    public enum Language { 
        English, 
        German, 
        Spanish, 
        Chinese,
        Russian,
    }
    
    [Header("Typing")]
    public string insertPause = "{p}";
    /// <summary>
    /// Marker replaced in GetLocalizedValue with the text of the HUD ship name label.
    /// </summary>
    public string insertShipName = "{SHIP}";

    [Header("Saving")] 
    [SerializeField] private bool loadLanguageOnStart = true;

    [Header("Current Language")] 
    [Tooltip("Reference to the language currently in use")]
    public Language currentLanguage;
    
    [Header("Language Names")] 
    [SerializeField] private string englishName = "English";
    /// <summary>
    /// These display names are both what GetLanguageName returns and the exact strings
    /// GetLanguageFromName compares against, so editing one changes both directions.
    /// </summary>
    [SerializeField] private string germanName = "German (Deutsch)";
    [SerializeField] private string spanishName = "Spanish (Español)";
    [SerializeField] private string chineseName = "Simplified Chinese (中文)";
    [SerializeField] private string russianName = "Russian (Русский)";
    
    /// <summary>
    /// Returned when a key has no table entry, or when the chosen text is null or empty.
    /// </summary>
    private string missingTextString = "Localized text not found";

    void Awake() {
        // If this is the only instance of the singleton, run code below: 
        if (I == null) {
            I = this;
        } else if (I != this) {
            Destroy(gameObject);
        }

        // Keeps the controller alive across scene loads so the chosen language persists.
        DontDestroyOnLoad(gameObject);
    }

    // Start is called before the first frame update
    void Start() {
        // Load live update
        var addon = BGRepo.I.Addons.Get<BGAddonLiveUpdate>();
        // The live-update addon is loaded before GetLanguage, so the language is chosen and texts
        // are refreshed after that load.
        addon.Load(true);
        
        GetLanguage();
    }

    private void GetLanguage() {
        // Probes ES3 once inside a try. If reading saved data throws, the error is logged and
        // currentLanguage keeps its serialized value, and no LocalizedText is refreshed.
        try {
            ES3.KeyExists("set_language");
        }
        catch (Exception) {
            Debug.LogError("Unable to load saved language");
            return;
        }

        // Settings are loaded before the key check, although settingsData is only read when
        // set_language exists.
        SettingsPersistentData settingsData = SaveController.I.LoadSettings();

        if (ES3.KeyExists("set_language")) {
            // false selects UpdateLocalizedText on each text rather than the incremental update.
            ChangeLanguage(settingsData.language, false);
        }
        else {
            Language language = GetSystemLanguage();
            ChangeLanguage(language, false);
        }
    }

    private Language GetSystemLanguage() {
        // The Steam language code wins while the Steam API is initialized. Codes not listed here,
        // for example "french", fall through to the OS language checks below.
        if (SteamManager.Initialized) {
            string language = SteamApps.GetCurrentGameLanguage();

            if (language == "english") {
                return Language.English;
            }
            else if (language == "german") {
                return Language.German;
            }
            else if (language == "schinese" || language == "tchinese") {
                return Language.Chinese;
            }
            else if (language == "russian") {
                return Language.Russian;
            }
            else if (language == "spanish" || language == "latam") {
                return Language.Spanish;
            }
        }

        // Also reached when Steam is not initialized.
        if (Application.systemLanguage == SystemLanguage.English) {
            return Language.English;
        } else if (Application.systemLanguage == SystemLanguage.German) {
            return Language.German;
        } else if (Application.systemLanguage == SystemLanguage.Chinese ||
                   Application.systemLanguage == SystemLanguage.ChineseSimplified ||
                   Application.systemLanguage == SystemLanguage.ChineseTraditional) {
            return Language.Chinese;
        } else if (Application.systemLanguage == SystemLanguage.Russian) {
            return Language.Russian;
        } else if (Application.systemLanguage == SystemLanguage.Spanish) {
            return Language.Spanish;
        }

        // Any OS language without a matching entry ends on English.
        return Language.English;
    }

    /// <summary>
    /// A key with no entity yields missingTextString. Otherwise the English cell is read first and
    /// kept unless the current language's cell is non-empty. For example, a German request for a
    /// row whose German cell is empty returns the English text.
    /// </summary>
    public string GetLocalizedValue(string key) {
        string localText = missingTextString;
        var temp = BG_LocalizedText.GetEntity(key);
        
        if (temp != null) {
            localText = BG_LocalizedText._English[temp.Id];
            if (currentLanguage == Language.German) {
                string foundText = BG_LocalizedText._German[temp.Id];
                if (foundText != null && foundText != "") {
                    localText = foundText;
                }
            } else if (currentLanguage == Language.Spanish) {
                string foundText = BG_LocalizedText._Spanish[temp.Id];
                if (foundText != null && foundText != "") {
                    localText = foundText;
                }
            } else if (currentLanguage == Language.Chinese) {
                string foundText = BG_LocalizedText._Chinese[temp.Id];
                if (foundText != null && foundText != "") {
                    localText = foundText;
                }
            } else if (currentLanguage == Language.Russian) {
                string foundText = BG_LocalizedText._Russian[temp.Id];
                if (foundText != null && foundText != "") {
                    localText = foundText;
                }
            } else {
                if (currentLanguage != Language.English) {
                    // Only reached for an enum value outside the five listed ones.
                    Debug.LogError("Language not recognized: " + currentLanguage);
                }
            }
        }
       
        // Also catches an empty English cell, so callers never receive null or "".
        if (localText == null || localText == "") {
            localText = missingTextString;
        }
        
        // Replace ship name variable in strings
        // Would be better to do this elsewhere, but works for now
        if (GameController.I != null && GameController.I.variables != null) {
            localText = localText.Replace(insertShipName, 
                    GameController.I.variables.hud.playerShipNameText.text);
        }

        return localText;
    }

    // Sets the current language and updates all active localized texts
    public void ChangeLanguage(Language toLanguage, bool incrementalTransition) {
        // The new value is stored first. FindObjectsOfType then returns only LocalizedText
        // components on active objects, so texts on inactive objects are not refreshed by this
        // call.
        currentLanguage = toLanguage;

        // List of references to all active Text objects in the currently loaded scene
        var texts = FindObjectsOfType<LocalizedText>();

        // Check if list of Text objects found in scene is not empty
        if (texts.Length != 0) {
            // Iterate through each Text game object
            for (int i = 0; i < texts.Length; i++) {
                // Null check, just in case
                if (texts[i] != null && texts[i].gameObject.activeInHierarchy) {
                    // Update text
                    if (incrementalTransition) {
                        texts[i].UpdateLocalizedTextIncrementally();
                    }
                    else {
                        texts[i].UpdateLocalizedText();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Short codes shown in room listings; Chinese maps to "CN", and an unlisted value logs an
    /// error and returns "??".
    /// </summary>
    public string GetLanguageAbbreviation(Language language) {
        if (language == Language.English) {
            return "EN";
        } else if (language == Language.German) {
            return "DE";
        } else if (language == Language.Spanish) {
            return "ES";
        } else if (language == Language.Chinese) {
            return "CN";
        } else if (language == Language.Russian) {
            return "RU";
        }
        
        Debug.LogError("Language not recognized: " + language.ToString());
        return "??";
    }
    
    /// <summary>
    /// Returns the serialized display name; an unlisted value logs an error and returns "Unknown".
    /// </summary>
    public string GetLanguageName(Language language) {
        if (language == Language.English) {
            return englishName;
        } else if (language == Language.German) {
            return germanName;
        } else if (language == Language.Spanish) {
            return spanishName;
        } else if (language == Language.Chinese) {
            return chineseName;
        } else if (language == Language.Russian) {
            return russianName;
        }
        
        Debug.LogError("Language not recognized: " + language.ToString());
        return "Unknown";
    }
    
    /// <summary>
    /// Get the language that matches a full language name
    /// </summary>
    public Language GetLanguageFromName(string name) {
        // Exact, case-sensitive comparison against the serialized display names; an unmatched name
        // logs an error and falls back to English.
        if (name == englishName) {
            return Language.English;
        } else if (name == germanName) {
            return Language.German;
        } else if (name == spanishName) {
            return Language.Spanish;
        } else if (name == chineseName) {
            return Language.Chinese;
        } else if (name == russianName) {
            return Language.Russian;
        }

        Debug.LogError("Language not recognized: " + name);
        return Language.English;
    }
}

/// <summary>
/// Container for an array of key/value items.
/// </summary>
public class LocalizationData {
    public LocalizationItem[] items;
}

/// <summary>
/// Marked Serializable so Unity's serializer can handle instances of this key/value pair.
/// </summary>
[Serializable]
public class LocalizationItem {
    public string key;
    public string value;
}
