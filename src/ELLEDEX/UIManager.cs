/*
 * Shows and hides UI panels through their CanvasGroup: showing activates the panel, makes it
 * interactable and fades it in; hiding makes it non-interactable, fades it out and deactivates
 * it. It also holds the popup and parental-gate tools, the registered gate and parents' panel,
 * and the static link openers.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ELLEDEX
{
    public class UIManager : Singleton<UIManager>
    {
        public enum CanvasTween
        {
            none
        }

        const string kContactEmail = "contact@kids-studio.example";
        const string kYoutubeUrl = "https://www.youtube.com/kids-studio.example";
        const string kPrivacyPolicyUrl = "https://kids-studio.example/privacy";
        const string kStoreUrl = "market://details?id=";

        public float tweenTime = 0.4f;
        public PopupPanelTools popupTools = new PopupPanelTools();
        public VerificationPanelTools parentsVerificationTools = new VerificationPanelTools();

        public ParentsVerification ParentsVerificator { get; set; }
        public ForParentsBase ForParents { get; private set; }

        public static PopupPanelTools PopupTools
        {
            get { return Instance.popupTools; }
        }

        public static VerificationPanelTools ParentsVerificationTools
        {
            get { return Instance.parentsVerificationTools; }
        }

        public void SetForParents(ForParentsBase forParents)
        {
            ForParents = forParents;
        }

        /// <summary>
        /// The panel fades in (CanvasTween has only none; outsideScreenValue is not read).
        /// onComplete runs when the tween ends.
        /// </summary>
        public void ShowPanel(CanvasGroup group, UnityAction onComplete = null, CanvasTween tween = CanvasTween.none, float outsideScreenValue = -1)
        {
            if (group == null)
                return;

            LeanTween.cancel(group.gameObject);
            if (!group.gameObject.activeSelf)
                group.alpha = 0;

            group.gameObject.SetActive(true);
            group.interactable = true;
            group.blocksRaycasts = true;

            LTDescr descr = LeanTween.alphaCanvas(group, 1, tweenTime);
            if (onComplete != null)
                descr.setOnComplete(onComplete.Invoke);
        }

        public void HidePanel(CanvasGroup group, UnityAction onComplete = null)
        {
            if (group == null)
                return;

            LeanTween.cancel(group.gameObject);
            group.interactable = false;
            group.blocksRaycasts = false;

            LeanTween.alphaCanvas(group, 0, tweenTime).setOnComplete(() =>
            {
                group.gameObject.SetActive(false);
                if (onComplete != null)
                    onComplete();
            });
        }

        public static void WriteGoodFeedback()
        {
            Application.OpenURL(kStoreUrl + Application.identifier);
        }

        public static void SendEmail()
        {
            string body = "\n\n________\nModel: " + SystemInfo.deviceModel + "\nSystem: " + SystemInfo.operatingSystem;
            Application.OpenURL("mailto:" + kContactEmail + "?subject=" + System.Uri.EscapeDataString("FEEDBACK: " + Application.identifier)
                + "&body=" + System.Uri.EscapeDataString(body));
        }

        public static void OpenYoutube()
        {
            Application.OpenURL(kYoutubeUrl);
        }

        public static void OpenPrivacyPolicy()
        {
            Application.OpenURL(kPrivacyPolicyUrl);
        }

        public static void OpenURL(string url)
        {
            Application.OpenURL(url);
        }

        /// <summary>
        /// Opens the store page of appId; withReferrer tags the link as coming from the other
        /// games list with referrerContent. useCalculator is not read: its caller passes false.
        /// </summary>
        public static void OpenStore(string appId, bool withReferrer, string referrerContent, bool useCalculator)
        {
            string url = kStoreUrl + appId;
            if (withReferrer)
                url += "&referrer=utm_medium%3DOtherGames%26utm_content%3D" + System.Uri.EscapeDataString(referrerContent);

            Application.OpenURL(url);
        }
    }
}
