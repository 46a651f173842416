/*
 * Toggles a mute flag for music or sound effects from a button click and shows desactivatedImage
 * while muted. Start reads the initial flag from SoundManager for the chosen type, then each click
 * flips the local flag, updates the image and writes the flag back.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class SoundUIButton : MonoBehaviour
{
    public enum SoundButtonType {
        music,
        sound
    }

    public SoundButtonType soundType;
    public Image desactivatedImage;
    bool isMuted;

    void Start()
    {
        isMuted = soundType.Equals(SoundButtonType.music) ? SoundManager.GetMusicMuted() : SoundManager.GetSoundMuted();

        Button button = GetComponent<Button>();

        if(desactivatedImage == null){
            // With no image assigned, the first Image found among this object's children is
            // used.
            foreach (Image image in GetComponentsInChildren<Image>(true))
            {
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

    void OnSoundButtonClicked()
    {
        isMuted = !isMuted;

        desactivatedImage.gameObject.SetActive(isMuted);

        if (soundType.Equals(SoundButtonType.music))
        {
            SoundManager.SetMusicMuted(isMuted);
            // The music toggle also writes the ambiance flag, so both follow the same state.
            SoundManager.SetAmbianceMuted(isMuted);
        }
        else
        {
            SoundManager.SetSoundMuted(isMuted);
        }
    }
}
