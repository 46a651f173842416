/*
 * Fills and opens the scene's PopupPanel as the like (rate us) popup or the no-internet popup,
 * and closes it; the panel is found the first time it is needed (its Awake closes its menus).
 */
using UnityEngine;
using UnityEngine.Events;

namespace ELLEDEX
{
    [System.Serializable]
    public class PopupPanelTools
    {
        static PopupPanel popupPanel;

        public UnityAction onLikePanelClosedAction;
        public bool inLikePanel;

        static PopupPanel Panel
        {
            get
            {
                if (popupPanel == null)
                    popupPanel = Object.FindObjectOfType<PopupPanel>();
                return popupPanel;
            }
        }

        public void OpenLikePanel()
        {
            PopupPanel panel = Panel;
            if (panel == null)
                return;

            CloseAllMenus();
            inLikePanel = true;
            Show(panel, null);
            panel.SetTitleInfo(PopupPanel.TitleInfo.TitleType.Stars, string.Empty);
            panel.SetCarlPlusTextPanel(PopupPanel.CarlPlusTextPanel.CarlPanelType.Happy,
                "POPUP_LIKE_TEXT");
            panel.SetTextButtonsPanel(PopupPanel.TextButtonsPanel.PanelType.AcceptOrCancel,
                "POPUP_LIKE_RATE", () =>
                {
                    UIManager.WriteGoodFeedback();
                    panel.ClosePopup();
                }, true, "POPUP_LIKE_LATER", panel.ClosePopup);
        }

        // Runs onLikePanelClosedAction once.
        public void LikePanelClosed()
        {
            inLikePanel = false;
            UnityAction action = onLikePanelClosedAction;
            onLikePanelClosedAction = null;
            if (action != null)
                action();
        }

        public void OpenNoInternetPanel(UnityAction onPanelClosed)
        {
            PopupPanel panel = Panel;
            if (panel == null)
                return;

            CloseAllMenus();
            Show(panel, onPanelClosed);
            panel.SetTitleInfo(PopupPanel.TitleInfo.TitleType.TextOnly, "POPUP_NO_INTERNET_TITLE");
            panel.SetCarlPlusTextPanel(PopupPanel.CarlPlusTextPanel.CarlPanelType.Sad,
                "POPUP_NO_INTERNET_TEXT");
            panel.SetTextButtonsPanel(PopupPanel.TextButtonsPanel.PanelType.OneOption, "POPUP_OK",
                panel.ClosePopup);
        }

        static void Show(PopupPanel panel, UnityAction onPanelClosed)
        {
            panel.OnPanelCloseAction = onPanelClosed;
            panel.panelOpen = true;
            UIManager.Instance.ShowPanel(panel.canvasGroup);
        }

        // Hides the popup; onPanelClosed runs once it has faded out.
        public static void ClosePanelStatic(UnityAction onPanelClosed)
        {
            PopupPanel panel = Panel;
            if (panel == null)
                return;

            panel.panelOpen = false;
            UIManager.Instance.HidePanel(panel.canvasGroup, onPanelClosed);
        }

        // Deactivates every sub-panel, so only those a Set method turns on are shown; the text
        // buttons' panel stays active, as SetTextButtonsPanel reads its buttons' labels through
        // the active hierarchy and shows each button itself.
        public static void CloseAllMenus()
        {
            PopupPanel panel = Panel;
            if (panel == null)
                return;

            Hide(panel.carlPlusTextPanel?.panel);
            Hide(panel.imagePlusTextPanel?.panel);
            Hide(panel.imageButtonsPanel?.panel);
            Hide(panel.complexButton1?.panel);
            Hide(panel.complexButton2?.panel);
            Hide(panel.thanksForBuyingSpecialPanel == null
                ? null : panel.thanksForBuyingSpecialPanel.gameObject);
            Hide(panel.backCoolStuff);
            Hide(panel.frontCoolStuff);
        }

        static void Hide(GameObject go)
        {
            if (go != null)
                go.SetActive(false);
        }
    }
}
