// Stand-in for the Unity engine: rendering, animation, particles, physics and camera as plain holders.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Sprite : Object { }
    public class Texture : Object { }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public int width { get; private set; }
        public int height { get; private set; }
        // Keeps the encoded image bytes as they are (nothing is decoded).
        internal byte[] m_Bytes;
        /// <summary>
        /// Unlike Unity, width and height keep their constructed values and any non-empty bytes
        /// count as success.
        /// </summary>
        public bool LoadImage(byte[] data) { m_Bytes = data; return data != null && data.Length > 0; }
        public byte[] EncodeToJPG() => m_Bytes ?? System.Array.Empty<byte>();
    }

    public class Material : Object { }
    public class Font : Object { }
    public class RuntimeAnimatorController : Object { }

    public class SpriteRenderer : Component
    {
        public Sprite sprite { get; set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
    }

    // Records what is played, stopped and emitted.
    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public int particleCount { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        /// <summary>
        /// particleCount only grows here, while Unity's count drops as particles die.
        /// </summary>
        public void Emit(int count) => particleCount += count;
    }

    // Keeps the parameters and the state set on it; every state exists.
    public class Animator : Behaviour
    {
        private static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();
        private readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
        private readonly HashSet<string> m_Triggers = new HashSet<string>();
        private string m_State;

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name ?? "") h = (h ^ c) * 16777619;
                lock (s_Names) s_Names[h] = name;
                return h;
            }
        }

        public void SetBool(string name, bool value) => m_Bools[name] = value;
        public void SetTrigger(string name) => m_Triggers.Add(name);
        public void ResetTrigger(string name) => m_Triggers.Remove(name);

        public bool HasState(int layerIndex, int stateID) => true;
        public void Play(string stateName) => m_State = stateName;
        public void Play(int stateNameHash)
        {
            lock (s_Names) s_Names.TryGetValue(stateNameHash, out m_State);
        }
        public void CrossFade(string stateName, float normalizedTransitionDuration) => Play(stateName);

        // The state and the bools that are on, for the host's screen.
        public override string ToString()
        {
            var on = new List<string>();
            foreach (var pair in m_Bools) if (pair.Value) on.Add(pair.Key);
            return (m_State ?? "-") + (on.Count > 0 ? " [" + string.Join(", ", on) + "]" : "");
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            float m = direction.magnitude;
            this.direction = m > 1e-6f ? direction / m : Vector3.forward;
        }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    // Screen and world coordinates are the same (a plain orthographic identity map).
    public class Camera : Behaviour
    {
        public Vector3 WorldToScreenPoint(Vector3 position) => position;
        public Ray ScreenPointToRay(Vector3 position) => new Ray(new Vector3(position.x, position.y, 0f), Vector3.forward);
    }

    public sealed class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
        public Camera worldCamera { get; set; }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// Always true here, and cam is ignored; Unity uses the camera for the projection and
        /// returns false when the ray misses the rectangle's plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect != null ? (Vector2)rect.InverseTransformPoint(screenPoint) : screenPoint;
            return true;
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
