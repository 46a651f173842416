/*
 * Toggles either music or sound-effect muting from a UI button and shows an overlay image while
 * muted. Start reads the current mute flag from SoundManager, finds an overlay if none was
 * assigned, and hooks the click handler. Each click then flips the local flag, updates the overlay
 * and writes the new value back to SoundManager.
 */
using UnityEngine;
using UnityEngine.UI;
using ELLEDEX;

namespace CR
{
    [RequireComponent(typeof(Button))]
    public class SoundUIButton : MonoBehaviour
    {
        public enum SoundButtonType
        {
            music,
            sound
        };

        public SoundButtonType soundType;
        public Image desactivatedImage;

        private bool isMuted;

        // Use this for initialization
        void Start()
        {
            isMuted = soundType.Equals(SoundButtonType.music) ? SoundManager.GetMusicMuted() : SoundManager.GetSoundMuted();

            Button button = GetComponent<Button>();

            if (desactivatedImage == null)
            {
                // Without an assigned image the first Image among this object's children is used.
                foreach (Image image in GetComponentsInChildren<Image>(true))
                {
                    // GetComponentsInChildren also returns this object's own Image, so that one is
                    // skipped. The true argument searches inactive children too, so an overlay
                    // left inactive in the scene is still found.
                    if (image.gameObject != gameObject)
                    {
                        desactivatedImage = image;
                        break;
                    }
                }
            }

            desactivatedImage.gameObject.SetActive(isMuted);
            button.onClick.AddListener(OnSoundButtonClicked);
        }

        private void OnSoundButtonClicked()
        {
            isMuted = !isMuted;
            desactivatedImage.gameObject.SetActive(isMuted);

            if (soundType.Equals(SoundButtonType.music))
            {
                // Music mode mutes ambiance together with music, while sound mode changes only the
                // sound flag.
                SoundManager.SetMusicMuted(isMuted);
                SoundManager.SetAmbianceMuted(isMuted);
            }
            else
            {
                SoundManager.SetSoundMuted(isMuted);
            }
        }
    }
}
