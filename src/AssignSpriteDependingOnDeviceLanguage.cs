/*
 * Picks a title sprite, a character sprite and a call-to-action string for the device language,
 * then writes them into whichever of the four UI targets are assigned. When Unity reports a known
 * SystemLanguage, Start matches entries on that enum. Otherwise it matches a two-letter code
 * against each entry's unknownUnityLanguageString, taking the code from the installed UI culture
 * in the editor or from GetLocaleCode on a device. The first match wins, and with no match the
 * inspector defaults stay.
 */
using UnityEngine;
using System.Globalization;
using UnityEngine.UI;
using Firebase.Analytics;

public class AssignSpriteDependingOnDeviceLanguage : MonoBehaviour {

	public Image imageTitleRenderer;
	public SpriteRenderer titleRenderer;
	public Image tomLocalizedImage;
	public Text tomGetItNowText;
	public Sprite defaultLocalizedTitleImage;
	public Sprite defaultLocalizedTomImage;
	/// <summary>
	/// Searched in order, and the first matching entry is used, so any later duplicate for the same
	/// language is ignored.
	/// </summary>
	public LocalizedImage[] localizedImages;
	public string defaultGetItNowText = "";
	[Header("Editing Tools")]
	public bool testLanguage = false;
	public int languageTestIndex = 0;
	[System.Serializable]
	public struct LocalizedImage{
		public SystemLanguage language;
		/// <summary>
		/// Compared case-sensitively with the two-letter code, and only when
		/// Application.systemLanguage is Unknown.
		/// </summary>
		public string unknownUnityLanguageString;
		public Sprite titleSprite;
		public Sprite sprite;
		public string getItNowText;
	}
    // Use this for initialization
    void Start()
    {

        // Locals shadow the serialized defaults so the fields keep their inspector values while a
        // match overwrites these copies.
        Sprite defaultLocalizedTitleImage = this.defaultLocalizedTitleImage;
        Sprite defaultLocalizedTomImage = this.defaultLocalizedTomImage;
		string defaultGetItNowText = this.defaultGetItNowText;

        for (int i = 0; i < localizedImages.Length; i++)
        {
            if (Application.systemLanguage != SystemLanguage.Unknown)
            {
                if (Application.systemLanguage.Equals(localizedImages[i].language))
                {
                    defaultLocalizedTomImage = localizedImages[i].sprite;
                    defaultLocalizedTitleImage = localizedImages[i].titleSprite;
					defaultGetItNowText = localizedImages[i].getItNowText;
                    break;
                }
            }

            else if (Application.systemLanguage == SystemLanguage.Unknown)
            {
                if (Application.systemLanguage.Equals(SystemLanguage.Unknown))
                {
                    try {
                        string unknownLanguage = string.Empty;
                        if (Application.isEditor)
                        {
                            CultureInfo currentCulture = CultureInfo.InstalledUICulture;
                            unknownLanguage = currentCulture.TwoLetterISOLanguageName;
							Debug.Log(unknownLanguage);
                        }
                        else
                        {
                            // The code is fetched again on each iteration, so the native lookup
                            // runs once per entry until one matches.
                            unknownLanguage =  GetLocaleCode();
                        }
                        if (unknownLanguage.Equals(localizedImages[i].unknownUnityLanguageString))
                        {
                            defaultLocalizedTomImage = localizedImages[i].sprite;
							defaultGetItNowText = localizedImages[i].getItNowText;
							defaultLocalizedTitleImage = localizedImages[i].titleSprite;
							// For the "hi" code the matched sprites are kept but the text is
							// forced to a fixed English string.
							if (unknownLanguage.Equals ("hi")) {
								defaultGetItNowText = "Get it now!";
							}
                            break;
                        }
                    }
					catch {
                        // Any exception during the code lookup ends the search, leaving the
                        // defaults in place.
                        break;
                    }
                }
            }
        }
		// Each target is optional and only non-null ones are written, so one component can drive a
		// UI Image, a SpriteRenderer, or both.
		if (imageTitleRenderer != null) {
			imageTitleRenderer.sprite = defaultLocalizedTitleImage;
		}
		if (titleRenderer != null) {
			titleRenderer.sprite = defaultLocalizedTitleImage;
		}
		if (tomLocalizedImage != null) {
			tomLocalizedImage.sprite = defaultLocalizedTomImage;
		}
		if (tomGetItNowText != null) {
			tomGetItNowText.text = defaultGetItNowText;
		}

    }

    public static string GetLocaleCode()
    {
        // "en" is returned in the editor and also when Locale.getDefault yields null.
        string locale = "en";
        if (Application.isEditor) { 
            return locale;
        }
        using (AndroidJavaClass cls = new AndroidJavaClass("java.util.Locale"))
        {
            if (cls != null)
            {
                using (AndroidJavaObject loc = cls.CallStatic<AndroidJavaObject>("getDefault"))
                {
                    if (loc != null)
                    {
                        locale = loc.Call<string>("getLanguage");
                        Debug.Log("Android lang: " + locale);
                    }
                    else
                    {
                        Debug.Log("locale null");
                    }
                }
            }
            else
            {
                Debug.Log("cls null");
            }
        }

        Debug.Log("Locale: " + locale);

        return locale;
    }
}
