/*
 * Serializable data for one television: its objects, map id, screen renderer and collider, per-car
 * screen sprites, positions hidden from the Inspector, and event-name prefixes. It holds no
 * behaviour.
 */
using UnityEngine;
using EvraLio.Functions;

[System.Serializable]
public class TelevisionSelector
{
    [HeaderAttribute("TV Properties")]
    public GameObject television;
    public GameObject post;
    public int mapID = 0;
    public SpriteRenderer screenSpriteRenderer;
    public Collider2D col;
    /// <summary>
    /// Sized for four car ids, the same count as the prefixes in firebaseCarEventsNames.
    /// </summary>
    public Sprite[] screenSpritePerCarID = new Sprite[4];
    [HideInInspector]
    public Vector3 startPos = Vector3.zero;
    [HideInInspector]
    public Vector3 postStartPos = Vector3.zero;
    [HideInInspector]
    public Vector3 outsidePos = Vector3.zero;
    [HideInInspector]
    public Vector3 postOutsidePos = Vector3.zero;

    [HeaderAttribute("Firebase")]
    public string[] firebaseCarEventsNames = { "foreuse_", "bulldozer_", "pelleteuse_", "grue_" };
}
