// Stand-in for UnityEngine.EventSystems: EventSystem (raycasts through Camera.main against the
// colliders, plus the host's own Click), pointer data, input modules and the click handler.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }

    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public int pointerId { get; set; }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> _systems = new List<EventSystem>();

        static EventSystem()
        {
            Engine.Resetting += () => _systems.Clear();
        }

        /// <summary>The last enabled one.</summary>
        public static EventSystem current => _systems.Count > 0 ? _systems[_systems.Count - 1] : null;

        private void OnEnable()
        {
            _systems.Add(this);
        }

        private void OnDisable()
        {
            _systems.Remove(this);
        }

        /// <summary>Lets this object's input module read the touches, as Unity's EventSystem does each frame.</summary>
        private void Update()
        {
            if (current != this)
                return;
            BaseInputModule module = GetComponent<BaseInputModule>();
            if (module != null && module.enabled)
                module.Process();
        }

        /// <summary>Fills raycastResults with the colliders under the position, through Camera.main, nearest first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            Camera camera = Camera.main;
            if (camera == null)
                return;
            Ray ray = camera.ScreenPointToRay(eventData.position);
            RaycastHit[] hits = Physics.RaycastAll(ray, camera.farClipPlane - camera.nearClipPlane, Physics.AllLayers);
            for (int i = 0; i < hits.Length; i++)
            {
                raycastResults.Add(new RaycastResult
                {
                    gameObject = hits[i].collider.gameObject,
                });
            }
        }

        /// <summary>
        /// The stand-in's own tap: OnPointerClick of the first IPointerClickHandler in the nearest hit
        /// object or its parents. False when this system is off or nothing handles the tap.
        /// </summary>
        public bool Click(Vector2 screenPos)
        {
            if (!isActiveAndEnabled)
                return false;
            var data = new PointerEventData(this) { position = screenPos };
            var results = new List<RaycastResult>();
            RaycastAll(data, results);
            if (results.Count == 0)
                return false;
            IPointerClickHandler handler = results[0].gameObject.GetComponentInParent<IPointerClickHandler>();
            if (handler == null || (handler is Object o && o == null))
                return false;
            handler.OnPointerClick(data);
            return true;
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem => GetComponent<EventSystem>();

        public abstract void Process();
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        internal readonly Dictionary<int, PointerEventData> _pointerData = new Dictionary<int, PointerEventData>();

        /// <summary>The data kept for this pointer id; null when there is none.</summary>
        protected PointerEventData GetLastPointerEventData(int id)
        {
            _pointerData.TryGetValue(id, out PointerEventData data);
            return data;
        }
    }

    /// <summary>Keeps one PointerEventData per finger in Input.touches, updated each frame, dropped when the finger is gone.</summary>
    public class StandaloneInputModule : PointerInputModule
    {
        public override void Process()
        {
            Touch[] touches = Input.touches;
            foreach (int id in _pointerData.Keys.Where(id => touches.All(t => t.fingerId != id)).ToList())
                _pointerData.Remove(id);
            foreach (Touch touch in touches)
            {
                if (!_pointerData.TryGetValue(touch.fingerId, out PointerEventData data) || touch.phase == TouchPhase.Began)
                {
                    data = data ?? new PointerEventData(eventSystem) { pointerId = touch.fingerId };
                    _pointerData[touch.fingerId] = data;
                }
                data.position = touch.position;
            }
        }
    }

    public class EventTrigger : MonoBehaviour
    {
    }
}
