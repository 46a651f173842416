/*
 * Declares a callback taking one Event, which resolves to Spine.Event through the enclosing Spine
 * namespace.
 */
using UnityEngine;

namespace Spine.Unity.Playables
{
	public delegate void SpineEventDelegate (Event e);
}
