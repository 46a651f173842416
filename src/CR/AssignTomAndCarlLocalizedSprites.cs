/*
 * Sets two title images to sprites loaded from Resources at the moment the scene starts. Start
 * scans the localizedImages table for the entry whose language matches the device language, then
 * builds each sprite path from that entry's Carl and Tom file names. Any image left without a
 * sprite gets the English one.
 */
using ELLEDEX.Functions;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace CR
{
    public class AssignTomAndCarlLocalizedSprites : MonoBehaviour
    {
        public Image imageTitleRenderer;
        public Image tomLocalizedImage;
        /// <summary>
        /// Only the first entry whose language equals Application.systemLanguage is used. Its
        /// carlTitleName and tomTitleName are appended to the carl_title and tom_title folders. If
        /// the table is empty the loop body never runs, so both images get the English sprites,
        /// even on a device whose language is Unknown.
        /// </summary>
        public LocalizedImage[] localizedImages;

        [Header("Editing Tools")]
        public bool testLanguage;
        public int languageTestIndex;

        [Serializable]
        public struct LocalizedImage
        {
            public SystemLanguage language;
            public string unknownUnityLanguageString;
            public string carlTitleName;
            public string tomTitleName;
        }
        // Start is called before the first frame update
        void Start()
        {
            Sprite carlLocalized = null;
            Sprite tomLocalized = null;
            for (int i = 0; i < this.localizedImages.Length; i++)
            {
                // When the system language is Unknown, the table is never compared. Every path in
                // this branch breaks on the first iteration, and only Hindi, as reported by
                // PreciseLocale, gets a localized sprite.
                if (Application.systemLanguage != SystemLanguage.Unknown)
                {
                    if (Application.systemLanguage.Equals(this.localizedImages[i].language))
                    {
                        carlLocalized = ComponentUtility.GetSpriteFromResources("Textures/Localization/carl_title/" + this.localizedImages[i].carlTitleName);
                        tomLocalized = ComponentUtility.GetSpriteFromResources("Textures/Localization/tom_title/" + this.localizedImages[i].tomTitleName);
                        break;
                    }
                }
                else
                {
                    if (PreciseLocale.GetLanguage() == "hi")
                    {
                        try
                        {
                            carlLocalized = ComponentUtility.GetSpriteFromResources("Textures/Localization/carl_title/hi");
                            tomLocalized = ComponentUtility.GetSpriteFromResources("Textures/Localization/tom_title/title_hin");
                            break;
                        }
                        catch(Exception e)
                        {
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }

            if (this.imageTitleRenderer != null)
            {
                // carlLocalized is null when there was no match, the table was empty, or the load
                // failed, so the English title is loaded instead.
                imageTitleRenderer.sprite = carlLocalized != null ? carlLocalized : ComponentUtility.GetSpriteFromResources("Textures/Localization/carl_title/en");
            }

            if (this.tomLocalizedImage != null)
            {
                tomLocalizedImage.sprite = tomLocalized != null ? tomLocalized : ComponentUtility.GetSpriteFromResources("Textures/Localization/tom_title/title_eng");
            }
        }
    }
}
