/*
 * Enums choosing which pose Spine mixes from and whether it mixes in or out.
 */
namespace Spine
{
	public enum MixPose
	{
		Setup,
		Current,
		CurrentLayered
	}

	public enum MixDirection
	{
		In,
		Out
	}
}
