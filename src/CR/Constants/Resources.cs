/*
 * Same four path strings as LocalData, kept separately, so editing one class leaves the other
 * unchanged. Inside CR.Constants, an unqualified Resources resolves to this class rather than
 * UnityEngine.Resources.
 */
using UnityEngine;

namespace CR.Constants
{
    public static class Resources
    {
        public const string Tom_title_path = "Textures/Localization/tom_title/";
        public const string Carl_title_path = "Textures/Localization/carl_title/";
        public const string Atlas_pop_up = "atlas_pop_up_";
        public const string Ui_atlas_texture = "Textures/UI/atlas_pop_up";
    }
}
