/*
 * Exposes an untyped renderer object, which callers must cast to the type they expect.
 */
namespace Spine
{
	public interface IHasRendererObject
	{
		object RendererObject { get; }
	}
}
