/*
 * Contract for items that box selection marks as selected or pre-selected, which also exposes
 * their Transform.
 */
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
	public interface IBoxSelectable
    {
        bool selected { get; set; }
        bool preSelected { get; set; }
        Transform transform { get; }
    }
}
