// Stand-in for the two UnityToolbag types missing from src/UnityToolbag: written from how those files use
// them, not the toolbag's source.
namespace UnityToolbag {
    public enum TitleSafeSizeMode {
        Percentage,
        Pixels
    }

    public interface IFuture<T> {
    }
}
