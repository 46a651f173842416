/*
 * Scene names and scene indexes are kept as two independent lists, so a name can exist without a
 * matching index. Each name must match a scene file exactly (Name_Road is "Test"), and any index
 * passed to SceneManager.LoadScene must match that scene's build-settings position.
 */
namespace CR.Constants
{
    public static class Scenes
    {
        public const string Name_ScenesManager = "ScenesManager";
        public const string Name_TitleScreen = "MainMenu";
        public const string Name_Garage = "SecondMenu";
        public const string Name_Road = "Test";
        public const string Name_Fireworks = "Destroyer";
        public const string Name_Carwash = "Lavomatic";
        public const string Name_Pizza = "Pizza";

        public const int Index_ScenesManager = 0;
        public const int Index_Garage = 2;
        public const int Index_Road = 3;
        public const int Index_Firework = 4;
        public const int Index_Carwash = 5;
        public const int Index_Pizza = 6;
    }
}
