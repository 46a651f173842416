using UnityEngine;
using CR.Managers;
using ELLEDEX;

namespace CR {
    /// <summary>
    /// Replaces the text in the Get Full Version UI according to system language, if it is existent
    /// </summary>

    public class SecondMenuLocalizator : MonoBehaviour {
        /// <summary>
        /// Control structure with each translation contents
        /// </summary>
        [System.Serializable]
        public struct LocalizedText {
            public SystemLanguage language;
            public string unknownUnityLanguageString; // Necessary for catching systemLanguage = Unknown languages (ie. "hi")
            public string getFullVersion;
            public string information;
            public string restoreIAP;
        }

        public LocalizedText defaultLocalization; // By default will be assumed as the English text
        public LocalizedText[] localizedText; // Include translations to Portuguese and Spanish, for example
        public GetFullVersionCanvasOptionsCR canvasOptions; // Ideally tie it at start with the prefab in the UIManager

        [HeaderAttribute("Editing Tools")]
        public bool testLanguage = false; // Change for Portuguese and Spanish testing
        public int languageTestIndex = 0; // 0 for testing Portuguese and 1 for Spanish, for example

        // Start is called before the first frame update
        void Start() {
            if (canvasOptions == null) {
                // Lookup order: the UIManager panel, then this object, then its parents. If all
                // fail, only a warning is logged and the text updates below are skipped.
                canvasOptions = ELLEDEX.UIManager.GetFullVersionTools as GetFullVersionCanvasOptionsCR;

                if (canvasOptions == null) {
                    canvasOptions = GetComponent<GetFullVersionCanvasOptionsCR>();
                    if (canvasOptions == null) {
                        canvasOptions = GetComponentInParent<GetFullVersionCanvasOptionsCR>();
                    }
                }
            }

            if (canvasOptions == null) {
                Debug.Log("WARNING! Get Full Version Panel is null");
            }

            string getFullVersionText = defaultLocalization.getFullVersion;
            string restoreIAPText = defaultLocalization.restoreIAP;

            for (int i = 0; i < localizedText.Length; i++) {
                // A known system language picks the first entry with that language; if none
                // matches, the English defaults stay.
                if (Application.systemLanguage != SystemLanguage.Unknown) {
                    if (Application.systemLanguage.Equals(localizedText[i].language)) {
                        getFullVersionText = localizedText[i].getFullVersion;
                        restoreIAPText = localizedText[i].restoreIAP;
                        break;
                    }
                }

                // With an Unknown system language the device locale is read again on every entry;
                // in the editor the installed UI culture stands in for the device.
                if (Application.systemLanguage == SystemLanguage.Unknown) {
                    if (Application.systemLanguage.Equals(SystemLanguage.Unknown)) {
                        try {
                            string precisedLocale = string.Empty;
                            if (Application.isEditor) {
                                var exec = System.Globalization.CultureInfo.InstalledUICulture;
                                precisedLocale = exec.TwoLetterISOLanguageName;
                                Debug.Log(precisedLocale);
                            } else {
                                precisedLocale = PreciseLocale.GetLanguage();
                            }

                            if (precisedLocale.Equals(localizedText[i].unknownUnityLanguageString)) {
                                // A Hindi match puts back the defaults; any other match copies the
                                // entry's texts. Either way the search stops.
                                if (precisedLocale.Equals("hi")) { // Exceptional case for Hindi: keeps the default texts
                                    getFullVersionText = defaultLocalization.getFullVersion;
                                    restoreIAPText = defaultLocalization.restoreIAP;
                                } else {
                                    getFullVersionText = localizedText[i].getFullVersion;
                                    restoreIAPText = localizedText[i].restoreIAP;
                                }
                                break;
                            }
                        } catch {
                            break;
                        }
                    }
                }
            }

            // With no serialization manager the title is always set; otherwise a special title it
            // reports is kept as is.
            if (XMLSerializationManager.Instance == null) {
                if (canvasOptions != null && canvasOptions.titleText != null) {
                    canvasOptions.titleText.text = getFullVersionText;
                }
            } else if (!XMLSerializationManager.Instance.SpecialTitleText && canvasOptions != null && canvasOptions.titleText != null) {
                canvasOptions.titleText.text = getFullVersionText; // For not to replace a special title with a translation
            }

            // The restore text is set whatever the special title flag says.
            if (canvasOptions != null && canvasOptions.restoreText != null) {
                canvasOptions.restoreText.text = restoreIAPText;
            }
        }
    }
}
