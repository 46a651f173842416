/// <summary>
/// Kinds of asset bundle; ResourcesManager takes one but loads everything from Resources.
/// </summary>
public static class AssetBundleInfo {
	public enum TYPE { PREFABS }
}
