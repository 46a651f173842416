/*
 * Plays one random sound from soundNames when the player hits this object, or with contactWithTool
 * also colliders on the MainCar or NoCarCol layers, either only once or with a cooldown between
 * plays.
 */
using UnityEngine;

using EvraLio.Interfaces;
public class PlaySoundOnContactWithCar : MonoBehaviour {

    public bool contactWithTool;
	public string[] soundNames;

    public bool onlyFirstTouch = true;
    bool isFirstTouch = true;
    /// <summary>
    /// Seconds since the last counted contact, growing until it passes 10; starting at 1 lets the
    /// first contact play at once.
    /// </summary>
    float timer = 1;


    void Start()
    {
        isFirstTouch = true;
        SoundManager.LoadSounds(soundNames);
    }

    void Update()
    {
        if(timer < 10)
        {
            timer += Time.deltaTime;
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
	{  
        if (isFirstTouch)
        { 
            if (
                (!contactWithTool && SaveParams.PlayerIsCollider(collision.collider))
                || ( contactWithTool &&
                     (
                        collision.collider.gameObject.layer.Equals(LayerMask.NameToLayer("MainCar"))
                        || SaveParams.PlayerIsCollider(collision.collider)
                        || collision.collider.gameObject.layer.Equals(LayerMask.NameToLayer("NoCarCol")))
                   )
               )
            {
                // With onlyFirstTouch off, a contact less than 0.75 s after the last one stays
                // silent but still resets the timer to 0.
                if (timer >= 0.75f)
                {
                    SoundManager.PlayRandomSound(soundNames);
                }
                if (onlyFirstTouch)
                {
                    isFirstTouch = false;
                }
                else
                {
                    timer = 0;
                }
            }
        }
	}

    void OnDestroy()
    {
    }
}
