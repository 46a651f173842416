// Stand-in for Polyglot's localization (Localization.Instance.SelectedLanguage, ILocalize): written from what this
// game's scripts call, not the library's source. The language follows Application.systemLanguage.
using System;
using UnityEngine;

namespace Polyglot {
    public enum Language {
        English, French, German, Spanish, Italian, Portuguese, Dutch, Russian, Polish, Swedish, Danish, Norwegian,
        Finnish, Czech, Hungarian, Romanian, Greek, Turkish, Arabic, Hebrew, Thai, Vietnamese, Indonesian, Japanese,
        Korean, Simplified_Chinese, Traditional_Chinese
    }

    public interface ILocalize {
        void OnLocalize();
    }

    public class Localization {
        static readonly Localization instance = new Localization();
        public static Localization Instance { get { return instance; } }

        /// <summary>
        /// Read-only here, worked out afresh from Application.systemLanguage on each read, whereas
        /// Polyglot's own SelectedLanguage can also be set.
        /// </summary>
        public Language SelectedLanguage {
            get {
                var system = Application.systemLanguage;
                if (system == SystemLanguage.Chinese || system == SystemLanguage.ChineseSimplified) return Language.Simplified_Chinese;
                if (system == SystemLanguage.ChineseTraditional) return Language.Traditional_Chinese;
                Language found;
                return Enum.TryParse(system.ToString(), out found) ? found : Language.English;
            }
        }
    }
}
