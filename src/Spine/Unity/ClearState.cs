/*
 * Interfaces that let a component expose its SkeletonRenderer, skeleton component or
 * SkeletonDataAsset without callers knowing its concrete type.
 */
using UnityEngine;

namespace Spine.Unity {
	public interface IHasSkeletonRenderer {
		SkeletonRenderer SkeletonRenderer { get; }
	}

	public interface IHasSkeletonComponent {
		ISkeletonComponent SkeletonComponent { get; }
	}

	public interface IHasSkeletonDataAsset {
		SkeletonDataAsset SkeletonDataAsset { get; }
	}
}
