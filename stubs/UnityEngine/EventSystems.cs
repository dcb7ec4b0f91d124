// Stand-in for Unity's UnityEngine.EventSystems: raycasts over the UI graphics by rectangle and drawing order
// (through the camera of a canvas that has one), clicks from touch 0; plus the host's click helper (EngineHost.Click).
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        protected virtual void OnEnable() { if (current == null) current = this; }
        /// <summary>
        /// Disabling the current system leaves current null even if another EventSystem is enabled;
        /// in Unity the next enabled EventSystem becomes current.
        /// </summary>
        protected virtual void OnDisable() { if (current == this) current = null; }

        protected virtual void Update()
        {
            if (current != this) return;
            foreach (var m in GetComponents<BaseInputModule>())
                if (m.isActiveAndEnabled) { m.Process(); break; }
        }

        /// <summary>
        /// Tests every active raycast-target graphic in the scene, the last drawn first; Unity
        /// casts only through raycaster components on canvases, such as GraphicRaycaster, which
        /// this search does without.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var drawn = new List<Graphic>();
            foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
                Collect(root.transform, true, drawn);
            for (int i = drawn.Count - 1; i >= 0; i--)
                if (RectTransformUtility.RectangleContainsScreenPoint(drawn[i].rectTransform, eventData.position, CameraOf(drawn[i])))
                    raycastResults.Add(new RaycastResult { gameObject = drawn[i].gameObject });
        }

        // The worldCamera of the nearest canvas above the graphic that is not a screen overlay and has one;
        // none: the screen's own space.
        static Camera CameraOf(Graphic g)
        {
            for (Transform t = g.transform; t != null; t = t.parent)
            {
                var canvas = t.GetComponent<Canvas>();
                if (canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay && canvas.worldCamera != null) return canvas.worldCamera;
            }
            return null;
        }

        // Depth-first pre-order = drawing order; a CanvasGroup with blocksRaycasts off stops its subtree,
        // except below a group that ignores parent groups.
        static void Collect(Transform t, bool blocks, List<Graphic> drawn)
        {
            if (!t.gameObject.activeInHierarchy) return;
            foreach (var g in t.GetComponents<CanvasGroup>())
            {
                if (!g.enabled) continue;
                if (g.ignoreParentGroups) blocks = true;
            }
            foreach (var g in t.GetComponents<CanvasGroup>())
                if (g.enabled && !g.blocksRaycasts) blocks = false;
            if (blocks)
                foreach (var g in t.GetComponents<Graphic>())
                    if (g.enabled && g.raycastTarget && g.rectTransform != null) drawn.Add(g);
            for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), blocks, drawn);
        }

        internal static GameObject ClickHandlerOf(GameObject go)
        {
            for (var t = go != null ? go.transform : null; t != null; t = t.parent)
                if (ClickHandlers(t.gameObject).Count > 0) return t.gameObject;
            return null;
        }

        internal static List<IPointerClickHandler> ClickHandlers(GameObject go)
        {
            var list = new List<IPointerClickHandler>();
            foreach (var c in go.GetComponents<Component>())
                if (c is IPointerClickHandler h && (!(c is Behaviour b) || b.isActiveAndEnabled)) list.Add(h);
            return list;
        }
    }

    public abstract class BaseInputModule : MonoBehaviour
    {
        public abstract void Process();
    }

    public class StandaloneInputModule : BaseInputModule
    {
        bool pressed;
        Vector2 lastPosition;
        GameObject pressHandler;

        GameObject HandlerAt(Vector2 position)
        {
            var es = EventSystem.current;
            if (es == null) return null;
            var data = new PointerEventData(es) { position = position };
            var results = new List<RaycastResult>();
            es.RaycastAll(data, results);
            return results.Count > 0 ? EventSystem.ClickHandlerOf(results[0].gameObject) : null;
        }

        public override void Process()
        {
            // Reads only touch 0; Unity's StandaloneInputModule also handles the mouse when there
            // is no touch.
            if (Input.touchCount > 0)
            {
                lastPosition = Input.GetTouch(0).position;
                if (!pressed) { pressed = true; pressHandler = HandlerAt(lastPosition); }
                return;
            }
            if (!pressed) return;
            pressed = false;
            var handler = HandlerAt(lastPosition);
            if (handler != null && handler == pressHandler)
            {
                var data = new PointerEventData(EventSystem.current) { position = lastPosition };
                foreach (var h in EventSystem.ClickHandlers(handler)) h.OnPointerClick(data);
            }
            pressHandler = null;
        }
    }
}

namespace UnityEngine
{
    using UnityEngine.EventSystems;

    public static partial class EngineHost
    {
        // A click on target, or on its nearest parent that takes clicks; returns the object clicked or null.
        public static GameObject Click(GameObject target)
        {
            var go = EventSystem.ClickHandlerOf(target);
            if (go == null) return null;
            var p = target.transform.position;
            var data = new PointerEventData(EventSystem.current) { position = new Vector2(p.x, p.y) };
            foreach (var h in EventSystem.ClickHandlers(go)) h.OnPointerClick(data);
            return go;
        }

        static partial void ResetParts()
        {
            EventSystem.current = null;
        }
    }
}
