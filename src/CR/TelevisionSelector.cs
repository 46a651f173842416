/*
 * Serializable data for one television: its object, map ID, screen renderer and collider, one
 * screen sprite per car ID, per-car event name prefixes, and start and outside positions.
 * SetStartPosition updates only startPos.
 */
using UnityEngine;

namespace CR
{
	[System.Serializable]
	public class TelevisionSelector
	{
        [Header("TV Properties")]
        public GameObject television;
        public int mapID;
		public SpriteRenderer screenSpriteRenderer;
		public Collider2D col;
		/// <summary>
		/// Sized for four car IDs, matching the four prefixes below.
		/// </summary>
		public Sprite[] screenSpritePerCarID = new Sprite[4];

        [Header("Firebase")]
        public string[] firebaseCarEventsNames = { "foreuse_", "bulldozer_", "pelleteuse_", "grue_" };

        [Header("Read Values")]
        public Vector3 startPos = Vector3.zero;
        public Vector3 outsidePos = Vector3.zero;

        public void SetStartPosition(Vector3 position)
        {
            startPos = position;
        }
    }
}
