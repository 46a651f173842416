/*
 * Dresses a car in its saved disguise when play starts. It picks a sprite from disguises and can
 * also push an 11-color or 5-color palette into the shader through a MaterialPropertyBlock. Both
 * steps index their arrays by SaveParams.Instance.disguiseID and are skipped when
 * SaveParams.Instance is null. WearDisguise and ChangeColors are public, so they can be called
 * again to switch the look at runtime. Color11 and Color5 hold the palette for each disguise, with
 * editable defaults.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Renderer))]
[ExecuteInEditMode]
public class CarDisguise : MonoBehaviour
{
    [Header("Colors 11")]
    public bool changeColors11;

    [Header("Colors 5")]
    public bool changeColors5;

    [Header("Disguise")]
    public bool changeDisguise = true;
    /// <summary>
    /// Indexed by disguise ID; an empty slot or an ID past the end only logs and leaves the current
    /// sprite.
    /// </summary>
    public Sprite[] disguises = new Sprite[6];
    /// <summary>
    /// colors is read when changeColors11 is on and colors5 otherwise; if both flags are set, the
    /// 11-color palette wins.
    /// </summary>
    public Color11[] colors = new Color11[6];
    public Color5[] colors5 = new Color5[6];
    void Start()
    {
        // ExecuteInEditMode also runs Start in the editor; this check keeps saved player data from
        // being applied outside play mode.
        if (Application.isPlaying)
        {
            if (SaveParams.Instance == null) { return; }

            if (changeDisguise)
            {
                WearDisguise(SaveParams.Instance.disguiseID);
            }

            if (changeColors11 || changeColors5)
            {
                ChangeColors(SaveParams.Instance.disguiseID);
            }
        }

    }

    public  void WearDisguise(int disguiseID)
    {
        if (!changeDisguise) { return; }
        // Only the upper bound is checked: with 6 sprites, ID 6 logs "disguise not found" and
        // keeps the sprite.
        if (disguiseID < disguises.Length && disguises[disguiseID] != null)
        {
            GetComponent<SpriteRenderer>().sprite = disguises[disguiseID];
        }
        else
        {
            Debug.Log("disguise not found");
        }
    }

    public void ChangeColors(int disguiseID)
    {
        if (!changeColors11 && !changeColors5) { return; }
        // The bound comes from the array that will be read: with changeColors11 on and 6 entries,
        // ID 5 passes and ID 6 returns early.
        if (disguiseID >= (changeColors11 ? colors.Length : colors5.Length))
        {
            Debug.Log("colors not found");
            return;
        }
        Renderer rend = GetComponent<Renderer>();
        // The current block is read first so other per-renderer properties already set survive; a
        // property block affects only this renderer, not the shared material.
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        rend.GetPropertyBlock(block);

        if (changeColors11)
        {
            // These property names must exist in the material's shader for the colors to show.
            block.SetColor("_Color1", colors[disguiseID].color1);
            block.SetColor("_Color2", colors[disguiseID].color2);
            block.SetColor("_Color3", colors[disguiseID].color3);
            block.SetColor("_Color4", colors[disguiseID].color4);
            block.SetColor("_Color5", colors[disguiseID].color5);
            block.SetColor("_Color6", colors[disguiseID].color6);
            block.SetColor("_Color7", colors[disguiseID].color7);
            block.SetColor("_Color8", colors[disguiseID].color8);
            block.SetColor("_Color9", colors[disguiseID].color9);
            block.SetColor("_Color10", colors[disguiseID].color10);
            block.SetColor("_Color11", colors[disguiseID].color11);
        }
        else
        {
            block.SetColor("_Color1", colors5[disguiseID].color1);
            block.SetColor("_Color2", colors5[disguiseID].color2);
            block.SetColor("_Color3", colors5[disguiseID].color3);
            block.SetColor("_Color4", colors5[disguiseID].color4);
            block.SetColor("_Color5", colors5[disguiseID].color5);
        }

        // Nothing changes on screen until the edited block is written back to the renderer.
        rend.SetPropertyBlock(block);
    }
}

/// <summary>
/// Eleven colors for one disguise, serializable so each entry can be edited in the inspector; the
/// defaults fill new entries.
/// </summary>
[System.Serializable]
public class Color11
{
    public Color32 color1 = new Color32(235, 0, 13, 255);        //Rojo oscuro
    public Color32 color2 = new Color32(235, 0, 13, 255);        //Rojo oscuro, duplicado
    public Color32 color3 = new Color32(255, 46, 66, 255);       //Rojo brillante
    public Color32 color4 = new Color32(255, 46, 66, 255);       //Rojo brillante, duplicado
    public Color32 color5 = new Color32(182, 31, 53, 255);       //Rojo medio
    public Color32 color6 = new Color32(69, 162, 253, 255);       //Azul brillante
    public Color32 color7 = new Color32(39, 132, 251, 255);       //Azul oscuro
    public Color32 color8 = new Color32(119, 153, 157, 255);      //Gris azulado
    public Color32 color9 = new Color32(92, 52, 35, 255);         //Marrón oscuro
    public Color32 color10 = new Color32(230, 230, 230, 255);     //Blanco roto
    public Color32 color11 = new Color32(255, 255, 255, 255);     //Blanco
}
/// <summary>
/// Five-color counterpart of Color11, used when changeColors5 is the active mode.
/// </summary>
[System.Serializable]
public class Color5
{
    public Color32 color1 = new Color32(119, 153, 157, 255);     //Gris azulado
    public Color32 color2 = new Color32(119, 153, 157, 255);      //Gris Azulado
    public Color32 color3 = new Color32(119, 153, 157, 255);     //Gris Azulado
    public Color32 color4 = new Color32(214, 235, 49, 255);      //Verde
    public Color32 color5 = new Color32(180, 208, 216, 255);      //Blanco Roto
}
