/*
 * Localizes the full-version panel's title, description and restore-purchase texts using the same
 * language lookup as AssignSpriteDependingOnDeviceLanguage. The target panel is found through the
 * inspector reference, this object, or a parent. Title and description are skipped when the
 * XMLSerializationManager flags special text for them.
 */
using UnityEngine;
using System.Globalization;

public class SecondMenuLocalizator : MonoBehaviour
{

	public LocalizedText defaultLocalization;
	public LocalizedText[] localizedText;
	public GetFullVersionCanvasOptions canvasOptions;
	[Header("Editing Tools")]
	public bool testLanguage = false;
	public int languageTestIndex = 0;



	[System.Serializable]
	public struct LocalizedText{
		public SystemLanguage language;
		public string unknownUnityLanguageString;
		public string getFullVersion;
		public string information;
		public string restoreIAP;
	}
	// Use this for initialization
	void Start () {
		if (canvasOptions == null) {
			canvasOptions = GetComponent<GetFullVersionCanvasOptions>();
		}

		if (canvasOptions == null) {
			canvasOptions = GetComponentInParent<GetFullVersionCanvasOptions>();
		}
		
		// Starts from defaultLocalization; a matching entry overwrites all three strings.
		string getFullVersion = defaultLocalization.getFullVersion;
		string information = defaultLocalization.information;
		string restoreIAP = defaultLocalization.restoreIAP;
		for (int i = 0; i < localizedText.Length; i++) {
			if (Application.systemLanguage != SystemLanguage.Unknown) {

				if (Application.systemLanguage.Equals (localizedText [i].language)) {
					getFullVersion = localizedText [i].getFullVersion;
					information = localizedText [i].information;
					restoreIAP = localizedText [i].restoreIAP;
					break;
				}
			}  else if (Application.systemLanguage == SystemLanguage.Unknown) {
				if (Application.systemLanguage.Equals (SystemLanguage.Unknown)) {
					try {
						string unknownLanguage = string.Empty;
						if (Application.isEditor) {
							CultureInfo currentCulture = CultureInfo.InstalledUICulture;
							unknownLanguage = currentCulture.TwoLetterISOLanguageName;
							Debug.Log (unknownLanguage);
						} else {
							unknownLanguage = AssignSpriteDependingOnDeviceLanguage.GetLocaleCode ();
						}
						if (unknownLanguage.Equals (localizedText [i].unknownUnityLanguageString)) {
							getFullVersion = localizedText [i].getFullVersion;
							information = localizedText [i].information;
							restoreIAP = localizedText [i].restoreIAP;
							if (unknownLanguage.Equals ("hi")) {
								// Unlike the sprite component, a "hi" match restores all three
								// default strings.
								getFullVersion = defaultLocalization.getFullVersion;
								information = defaultLocalization.information;
								restoreIAP = defaultLocalization.restoreIAP;
							}
							break;
						}
					}
					catch {
						// An exception in the code lookup ends the search with the defaults.
						break;
					}
				}
			}
		}

		if (Singleton<XMLSerializationManager>.Instance == null) {
			if (canvasOptions.titleText != null) {
				canvasOptions.titleText.text = getFullVersion;
			}
			if (canvasOptions.descriptionText != null) {
				canvasOptions.descriptionText.text = information;
			}
		} else {
			// The manager's special-text flags let server-provided text stand instead of the
			// localized string.
			if (!Singleton<XMLSerializationManager>.Instance.SpecialTitleText && canvasOptions.titleText != null) {
				canvasOptions.titleText.text = getFullVersion;
			}
			if (!Singleton<XMLSerializationManager>.Instance.SpecialDescriptionText && canvasOptions.descriptionText != null) {
				canvasOptions.descriptionText.text = information;
			}
		}




		// The restore text is written in every case, with no special-text check.
		if (canvasOptions.restoreText != null) {
			canvasOptions.restoreText.text = restoreIAP;
		}
	}

}
