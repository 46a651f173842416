/*
 * Static helpers that load assets by path from Unity's Resources folders: one asset, all assets at
 * a path, or asynchronously.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public static class ResourcesManager {
	public static T Load<T>(string name, AssetBundleInfo.TYPE bundleType) where T : Object {
		return Resources.Load<T>(name);
	}

	public static T[] LoadAll<T>(string name, AssetBundleInfo.TYPE bundleType) where T : Object
	{
		return Resources.LoadAll<T>(name);
	}

	public static AsyncOperation LoadAsync<T>(string name, AssetBundleInfo.TYPE bundleType) where T : Object {
		return Resources.LoadAsync<T>(name);
	}

	public static T GetAssetFromAsyncOperation<T>(AsyncOperation operation) where T : Object {
		// The operation must be the ResourceRequest from LoadAsync; any other AsyncOperation makes
		// the cast throw.
		return (T)((ResourceRequest)operation).asset;
	}
}
