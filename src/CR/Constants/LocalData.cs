/*
 * Resource folder paths for localized title textures and the pop-up UI atlas, plus a name prefix
 * ending in an underscore. The title paths end in a slash, so file names can be appended directly.
 */
using UnityEngine;

namespace CR.Constants
{
    public static class LocalData
    {
        public const string Tom_title_path = "Textures/Localization/tom_title/";
        public const string Carl_title_path = "Textures/Localization/carl_title/";
        public const string Atlas_pop_up = "atlas_pop_up_";
        public const string Ui_atlas_texture = "Textures/UI/atlas_pop_up";
    }
}
