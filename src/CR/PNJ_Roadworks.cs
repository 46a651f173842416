/*
 * Holds one selectable car's settings in PNJManagerRoadworks.pnjs: the prefab name, the cache and
 * remorque flags that decide which child visuals are toggled, a size factor, and sound names
 * loaded and unloaded as a group.
 */
using ELLEDEX;
using UnityEngine;

namespace CR
{
    [System.Serializable]
    public class PNJ_Roadworks
    {
        /// <summary>
        /// Appended to "Prefabs/PNJ/" to load the prefab; when empty, the manager skips sound
        /// loading and unloading.
        /// </summary>
        public string carName = string.Empty;

        public bool hasCache = false;

        public bool carWithRemorque = false;

        /// <summary>
        /// Multiplied by the caller's scaleMultiplier to set the car's x and y scale.
        /// </summary>
        public float carSize = 1.3f;

        public string onEnterScreenSound;
        public string onEventActionSound;
        public string onFinishEventSound;
        public string onEndingEnterSound;
        public string onEndingFinishSound;

        /// <summary>
        /// Copies the assigned fields one by one into a separate entry.
        /// </summary>
        public PNJ_Roadworks(PNJ_Roadworks copyFrom)
        {
            carName = copyFrom.carName;
            carSize = copyFrom.carSize;
            hasCache = copyFrom.hasCache;
            carWithRemorque = copyFrom.carWithRemorque;
            onEnterScreenSound = copyFrom.onEnterScreenSound;
            onFinishEventSound = copyFrom.onFinishEventSound;
            onEndingFinishSound = copyFrom.onEndingFinishSound;
            onEventActionSound = copyFrom.onEventActionSound;
        }
        
        public void LoadSounds()
        {
            SoundManager.LoadSound(onEnterScreenSound);

            SoundManager.LoadSound(onEventActionSound);
            SoundManager.LoadSound(onFinishEventSound);
            
            SoundManager.LoadSound(onEndingEnterSound);
            SoundManager.LoadSound(onEndingFinishSound);
            
        }

        public void UnloadSounds()
        {
            SoundManager.UnloadSound(onEnterScreenSound);

            SoundManager.UnloadSound(onEventActionSound);
            SoundManager.UnloadSound(onFinishEventSound);

            SoundManager.UnloadSound(onEndingEnterSound);
            SoundManager.UnloadSound(onEndingFinishSound);
        }
    }
}
