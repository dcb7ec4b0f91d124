// Stand-in for Unity's CanvasGroup, Canvas, Camera, Animator, AudioSource and RectTransformUtility:
// state only; nothing is rendered, animated or played.
namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_BlocksRaycasts = true;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] bool m_IgnoreParentGroups;

        public float alpha { get => m_Alpha; set => m_Alpha = value; }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool ignoreParentGroups { get => m_IgnoreParentGroups; set => m_IgnoreParentGroups = value; }
    }

    public class Camera : Behaviour
    {
        [SerializeField] int m_CullingMask = -1;
        public int cullingMask { get => m_CullingMask; set => m_CullingMask = value; }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        [SerializeField] Camera m_WorldCamera;
        public Camera worldCamera { get => m_WorldCamera; set => m_WorldCamera = value; }
        public RenderMode renderMode { get; set; }
    }

    public class Animator : Behaviour
    {
        internal string state;
        /// <summary>
        /// Only the state name is kept; the layer and normalizedTime arguments are ignored.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => state = stateName;
        public void Stop() => state = null;
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] bool m_Mute;
        [SerializeField] float m_Volume = 1f;
        bool playing;

        public AudioClip clip { get => m_Clip; set { if (m_Clip != value) playing = false; m_Clip = value; } }
        public bool mute { get => m_Mute; set => m_Mute = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        /// <summary>
        /// Stays true from Play until Stop or a clip change, since no clip ever ends here; in Unity
        /// it turns false when a non-looping clip finishes.
        /// </summary>
        public bool isPlaying => playing && m_Clip != null;

        public void Play() { if (m_Clip != null && isActiveAndEnabled) playing = true; }
        public void Stop() => playing = false;
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// Ignores the camera and returns the world x and y; Unity projects through the camera when
        /// one is given.
        /// </summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => new Vector2(worldPoint.x, worldPoint.y);

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) =>
            RectangleContainsScreenPoint(rect, screenPoint, null);

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var p) && rect.rect.Contains(p);

        // Without a camera the screen point goes along the z axis onto the rect's plane (screen space = world space
        // of the canvas); with one it is a ray from the camera through that point (Unity's default field of view,
        // 60 degrees vertical), met with the rect's plane in front of the camera. Then into the rect's local space.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
            Vector3 direction = Vector3.forward;
            if (cam != null)
            {
                float perPixel = System.MathF.Tan(30f * Mathf.Deg2Rad) / (Screen.height / 2f);
                origin = cam.transform.position;
                direction = cam.transform.rotation * new Vector3((screenPoint.x - Screen.width / 2f) * perPixel,
                    (screenPoint.y - Screen.height / 2f) * perPixel, 1f);
            }
            Vector3 normal = rect.rotation * Vector3.forward;
            float along = Vector3.Dot(direction, normal);
            if (Mathf.Abs(along) < 1e-6f) return false;
            float t = Vector3.Dot(rect.position - origin, normal) / along;
            if (cam != null && t < 0f) return false;
            localPoint = rect.InverseTransformPoint(origin + direction * t);
            return true;
        }
    }
}
