/*
 * The type of PopupPanel's backgroundSizer; nothing reads that field, so the class holds nothing.
 */
using UnityEngine;

namespace ELLEDEX
{
    public class UISetHeightDependingOnActivePanels : MonoBehaviour
    {
    }
}
