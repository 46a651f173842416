/*
 * Editor-created settings asset with music paths and a ground colour, plus Christmas alternatives
 * and an isChristmas flag.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "RoadworksSettings", menuName = "Custom/Game Data Roadworks", order = 1)]
public class RoadworksSettingsScriptableObject : ScriptableObject
{
    [Header("Audio")]
    public string roadMusicPath;
    public string mainMenuMusicPath;

    [Header("Colors")]
    public Color groundColor;
    
    [Header("Christmas")]
    public bool isChristmas;
    public string christmasRoadMusicPath;
    public Color christmasGroundColor;
}
