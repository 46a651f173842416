/*
 * Bundles a vertex count, vertex, UV and color arrays, and the MeshGenerator into one struct
 * passed to a callback. The struct is copied on each call, but its arrays stay shared references.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace Spine.Unity {
	[StructLayout(LayoutKind.Sequential)]
	public struct MeshGeneratorBuffers {
		public int vertexCount;
		public Vector3[] vertexBuffer;
		public Vector2[] uvBuffer;
		public Color32[] colorBuffer;
		public MeshGenerator meshGenerator;
	}

	public delegate void MeshGeneratorDelegate (MeshGeneratorBuffers buffers);
}
