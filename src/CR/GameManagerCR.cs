/*
 * Boots the game. Awake builds a two-child container under this object. The shared ELLEDEX
 * managers are initialised under the first child and the game's own managers under the second. The
 * game is then flagged as initialised and OnGameInitializedCallback fires. Start either runs the
 * splash-screen first load or, when the scene was opened directly, fades out and marks the main
 * menu as the current screen.
 */
using UnityEngine;
using CR.Managers;
using CR.Constants;
using System;

namespace CR
{
    public class GameManagerCR : Singleton<GameManagerCR>
    {

        public bool gameInitialized = false;

        public static Action OnGameInitializedCallback;

        #region Tyding Singletons

        /// <summary>
        /// Returns false rather than failing when no instance exists yet, and true only after
        /// OnAwake has run to its end.
        /// </summary>
        public static bool GameInitalized { get { return Instance != null && Instance.gameInitialized; } }
        #endregion


        protected override void Awake()
        {
            Init();
            base.Awake();
        }

        protected override void OnAwake()
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            NotImplementedLogs.Log("This should be done only for version CCW");
            Layers.SetCollisionMatrixFromConstants();

            // Children are created only when there are none. The Init calls below address them by
            // index, so child 0 must be the shared container and child 1 the local one.
            if (this.transform.childCount <= 0)
            {
                GameObject GlobalGO = new GameObject();
                GlobalGO.name = "Global";
                GlobalGO.transform.SetParent(this.transform);

                GameObject LocalGO = new GameObject();
                LocalGO.name = "Local";
                LocalGO.transform.SetParent(this.transform);
                LocalGO.transform.SetAsLastSibling();
            }

            #region Tyding Singletons

            ELLEDEX.ScenesManager.Init(this.transform.GetChild(0)); //scenesmanager

            ELLEDEX.DebugManager.Init(this.transform.GetChild(0));//debug manager

            ELLEDEX.SoundManager.Init(this.transform.GetChild(0));//sound manager

            ELLEDEX.UIManager.Init(this.transform.GetChild(0));//UIManager

            ELLEDEX.DataManager.Init(this.transform.GetChild(0));//data manager

            ELLEDEX.OtherGameManagerBasic.Init(this.transform.GetChild(0));//ogm

            CR.Managers.IAPPurchaserRoadworks.Init(this.transform.GetChild(1));

            //locals
            CR.Managers.GaManagerRoadworks.Init(this.transform.GetChild(1));

            CR.Managers.TouchManagerCR.Init(this.transform.GetChild(1));

            CR.Managers.BlockingCanvasRoadworksManager.Init(this.transform.GetChild(1));

            CR.Managers.XMLSerializationManager.Init(this.transform.GetChild(1));

            CR.Managers.DataRoadworks.Init(this.transform.GetChild(1));

            #endregion

            // Set before the callback fires, so subscribers that read GameInitalized already see
            // true.
            gameInitialized = true;

            if (OnGameInitializedCallback != null)
                OnGameInitializedCallback();
        }

        void Start()
        {
			// From the manager scene the splash and first scene still have to load; otherwise the
			// scene is already in place and only the fade and screen tracking run.
			if (ELLEDEX.ScenesManager.LoadedFromManagerScene)
			{
				FirstSceneLoad();
			}
			else
			{
				ELLEDEX.ScenesManager.Instance.FadeOut();
				
				ELLEDEX.GAManager.SetCurrentScreen(ELLEDEX.ScreenType.main_menu_screen);
			}
        }

        public void FirstSceneLoad()
        {
            // The listener is registered before FirstSceneLoad starts, so it is in place when the
            // splash-finished notification arrives.
            ELLEDEX.ScenesManager.Instance.AddOnSplashScreenFinishedListener(OnSplashScreenFinished);
            ELLEDEX.ScenesManager.Instance.FirstSceneLoad();
        }

        void OnSplashScreenFinished()
        {
            ELLEDEX.GAManager.SetCurrentScreen(ELLEDEX.ScreenType.main_menu_screen);

            ELLEDEX.ScenesManager.Instance.LoadSceneAdditive("MainMenu");
        }
    }
}
