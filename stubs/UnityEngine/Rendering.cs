// Stand-in for the Unity engine (UnityEngine): the camera's projection, and renderers, particles, animator, audio and gizmos that draw nothing.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        private static readonly List<Camera> cameras = new List<Camera>();

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        /// <summary>
        /// The aspect is always the screen's width over its height, and it cannot be set, unlike
        /// Unity's Camera.aspect, which can be assigned.
        /// </summary>
        public float aspect => (float)Screen.width / Screen.height;

        public static Camera main => cameras.FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));
        public static Camera[] allCameras => cameras.Where(c => c.isActiveAndEnabled).ToArray();

        // Perspective projection: the camera looks along its local +z, x and y span the viewport from 0 to 1.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var height = 2f * Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f) * local.z;
            return new Vector3(0.5f + local.x / (height * aspect), 0.5f + local.y / height, local.z);
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            var tangent = Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            var direction = transform.rotation * new Vector3((position.x - 0.5f) * 2f * tangent * aspect, (position.y - 0.5f) * 2f * tangent, 1f);
            return new Ray(transform.position + direction * nearClipPlane, direction);
        }

        internal override void OnAttached() => cameras.Add(this);
        internal override void OnDetached() => cameras.Remove(this);
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }

        // Seen when its position falls inside the main camera's viewport.
        public bool isVisible
        {
            get
            {
                // Only the main camera and the transform's position count here, while Unity's
                // isVisible is true when any camera sees the renderer's bounds, so a large object
                // whose pivot is off screen reads as not visible.
                var camera = Camera.main;
                var point = camera ? camera.WorldToViewportPoint(transform.position) : Vector3.back;
                return point.z > 0f && point.x >= 0f && point.x <= 1f && point.y >= 0f && point.y <= 1f;
            }
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public bool emitting { get; set; } = true;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class CanvasRenderer : Component
    {
        public bool cull { get; set; }
    }

    public sealed class ParticleSystem : Component
    {
        public struct EmitParams
        {
            public Vector3 position { get; set; }
        }

        public void Emit(EmitParams emitParams, int count) { }
    }

    public sealed class Animator : Behaviour { }

    public sealed class AudioClip : Object { }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;

        public void Play() { }
        public void Stop() { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
