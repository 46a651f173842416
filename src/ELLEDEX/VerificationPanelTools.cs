/*
 * Parental gate: shows the registered ParentsVerification panel and runs the guarded action (or
 * opens the guarded canvas) only when the adult answers right.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ELLEDEX
{
    [System.Serializable]
    public class VerificationPanelTools
    {
        UnityAction onCloseCalculatorAction;

        // Runs once, when the next opened gate closes, whatever the answer.
        public void SetOnCloseCalculatorAction(UnityAction action)
        {
            onCloseCalculatorAction = action;
        }

        public void OpenCalculator(UnityAction onGoodAnswer)
        {
            ParentsVerification verificator = UIManager.Instance.ParentsVerificator;
            if (verificator == null)
            {
                Debug.LogError("No parents verification registered");
                return;
            }

            verificator.OnGoodAnswerCallback = onGoodAnswer;
            verificator.OnClose = onCloseCalculatorAction;
            onCloseCalculatorAction = null;
            UIManager.Instance.ShowPanel(verificator.GetComponent<CanvasGroup>());
        }

        public void OpenCalculatorAndSetToOpenCanvas(CanvasGroup canvas, UnityAction onOpened,
            UIManager.CanvasTween tween, float outsideScreenValue)
        {
            OpenCalculator(() =>
            {
                UIManager.Instance.ShowPanel(canvas, null, tween, outsideScreenValue);
                if (onOpened != null)
                    onOpened();
            });
        }
    }
}
