/*
 * Subclass of Unity's EventTrigger that adds nothing, so it acts just like EventTrigger.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ArrowButton : EventTrigger
{ 
}
