// Stand-in for the Unity engine's Camera: written from what this game's scripts call, not the engine's source.
// Nothing is drawn; screen, viewport and world points are converted from the transform, the size and Screen.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public sealed class Camera : Behaviour {
        static readonly List<Camera> cameras = new List<Camera>();

        public Camera() { cameras.Add(this); }

        static IEnumerable<Camera> Live() {
            cameras.RemoveAll(c => c == null);
            return cameras.Where(c => c.isActiveAndEnabled).ToArray();
        }
        public static Camera main { get { return Live().FirstOrDefault(c => c.CompareTag("MainCamera")); } }

        /// <summary>
        /// Cameras here start orthographic; a Camera component added in Unity starts in perspective
        /// mode, with the same size of 5 and field of view of 60.
        /// </summary>
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;

        /// <summary>
        /// The aspect here cannot be set and is always the screen's width over its height, so every
        /// conversion spans the whole screen; in Unity it can be assigned.
        /// </summary>
        public float aspect { get { return (float)Screen.width / Screen.height; } }
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }

        float HalfHeight(float distance) {
            return orthographic ? orthographicSize : distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position) {
            return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        }
        public Vector3 ViewportToScreenPoint(Vector3 position) {
            return new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position) {
            float h = HalfHeight(position.z);
            var local = new Vector3((position.x * 2f - 1f) * h * aspect, (position.y * 2f - 1f) * h, position.z);
            return transform.position + transform.rotation * local;
        }
        public Vector3 WorldToViewportPoint(Vector3 position) {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight(local.z);
            return new Vector3(local.x / (h * aspect) * 0.5f + 0.5f, local.y / h * 0.5f + 0.5f, local.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
    }
}
