/*
 * Handles touches each frame for scene objects. It keeps a per-finger list of touches and raycasts
 * each finger through the current EventSystem. A free finger starts pointer handling on a
 * MovableObject under it or, failing that, scrolls the camera once a single finger has moved far
 * enough. The MovableObject last under a finger is tracked so it can be sent a pointer-up when
 * another takes its place. State is cleared when the last finger lifts. Pointer data per finger
 * comes from the custom input module, so it and the EventSystem must be assigned.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuabeVia.UserInput
{
    public class TouchController : UnityDI.SceneObjectBinding.SceneObject
    {
        /// <summary>
        /// Static, so shared by all instances; this class only reads them and clears them when no
        /// touches remain.
        /// </summary>
        public static bool IsDragObject;
        public static bool IsSelectObject;

        [SerializeField]
        private UnityEngine.EventSystems.EventSystem _eventSystem;
        [SerializeField]
        private StandaloneInputModuleCustom _standaloneInputModuleCustom;
        /// <summary>
        /// Minimum distance in pixels from the first touch point before a single finger scrolls the
        /// camera.
        /// </summary>
        [SerializeField]
        private int _scrollThreshold = 1;

        /// <summary>
        /// Zero means no start point yet; it is set on the first eligible single-finger frame.
        /// </summary>
        private UnityEngine.Vector2 _startPointDown;

        /// <summary>
        /// Shared by every IsTouchUi call, which overwrites its position before each raycast.
        /// </summary>
        private readonly PointerEventData _pointerData = new PointerEventData(EventSystem.current);

        /// <summary>
        /// Holds the last known Touch per fingerId, including fingers that lifted this frame, until
        /// the next loop drops them.
        /// </summary>
        private List<UnityEngine.Touch> _touches = new List<UnityEngine.Touch>();

        /// <summary>
        /// Set once a scroll starts; it stops the MovableObject search until every finger lifts.
        /// </summary>
        private bool _isScrollCamera;

        private InputController _inputController;
        private QuabeVia.Controller.Camera.BaseScrollController _scrollController;

        private DRARITEC.Manipulation.Controllers.MovableObject _lastMO;
        private UnityEngine.Touch _lastTouch;

        // Expose
        public int TouchesCount
        {
            get { return InputController.Touches.Count; }
        }

        public InputController InputController
        {
            get
            {
                if (!_inputController)
                    _inputController = GetComponent<InputController>();
                return _inputController;
            }
        }

        /// <summary>
        /// Found scene-wide and cached once found.
        /// </summary>
        public QuabeVia.Controller.Camera.BaseScrollController ScrollController
        {
            get
            {
                if (!_scrollController)
                    _scrollController =
                        FindObjectOfType<QuabeVia.Controller.Camera.BaseScrollController>();
                return _scrollController;
            }
        }

        private void Update()
        {
            // Сбрасываем пальцы. которые отжались
     
            foreach (UnityEngine.Touch touch in InputController.Touches)
            {
                // Known fingers get their stored Touch replaced with this frame's value; new ones
                // are appended.
                if (!_touches.Any(t => t.fingerId == touch.fingerId))
                {
                    _touches.Add(touch);
                }
                else
                {
                    for (var i = 0; i < _touches.Count; i++)
                    {
                        if (_touches[i].fingerId == touch.fingerId)
                            _touches[i] = touch;
                    }
                }
            }

            // The copy lets lifted fingers be removed from _touches while iterating.
            List<UnityEngine.Touch> snapshot = new List<UnityEngine.Touch>(_touches);
            
            // Перебираем пальцы
            for (int index = 0, count = snapshot.Count; index < count; index++)
            {
                UnityEngine.Touch touch = snapshot[index];
                // Не обрабатываем свернувшиеся пальцы НО они нужны при перебирании.
                if (!InputController.Touches.Any(t => t.fingerId == touch.fingerId))
                {
                    _touches.Remove(touch);
                    continue;
                }

                // Проверка на UI
                List < RaycastResult > results = new List<RaycastResult>();
                // results is filled for every touch and reused below to find MovableObjects, even
                // when a UI hit is among them.
                bool isUi = IsTouchUi(touch.position, results);

                // Если это не подзум не драг и не перенос обьекта и не UI
                if (!IsDragObject && !IsSelectObject && !isUi)
                {
                    // Сначала смотрим есть ли перетаскиваемые объекты
                    DRARITEC.Manipulation.Controllers.MovableObject draggedObject = null;

                    if (!_isScrollCamera)
                    {
                        // Hits come front to back, so a Tap layer, CantBePlaced or Wall hit in
                        // front stops the search for objects behind it.
                        foreach (RaycastResult result in results)
                        {
                            // пропускаем по признакам
                            if (result.gameObject.layer == Layers.Tap.LayerIndex ||
                                result.gameObject.tag == "CantBePlaced" || result.gameObject.tag == "Wall")
                                break;

                            // если MO  и не DragObj
                            DRARITEC.Manipulation.Controllers.MovableObject mo =
                                result.gameObject.GetComponentInParent<DRARITEC.Manipulation.Controllers.MovableObject>();
                            // The first MovableObject whose IsDragable is false receives the
                            // pointer-down.
                            if (mo && !mo.IsDragable)
                            {
                                draggedObject = mo;
                                break;
                            }
                        }
                    }

                    if (draggedObject)
                    {
                        // Перетаскиваем пол
                        draggedObject.OnPointerDownStart(GetPointerData(touch));
                    }
                    else // Перетаскиваемых мо нет значит можем перетащить фон
                    {
                        // Подзум
                        if (InputController.Touches.Count == 1 && ScrollController)
                        {
                            // Мы не двигаем pointer для получения delta а просто смотрим на разницу между ПЕРВЫМ стартом
                            // и текущим положением
                            if (_startPointDown == UnityEngine.Vector2.zero)
                                _startPointDown = touch.position;

                            // With the default threshold of 1, any movement of one pixel or more
                            // from the start point starts scrolling. Each frame at or past the
                            // threshold scrolls by the touch delta.
                            float distance = UnityEngine.Vector2.Distance(_startPointDown, touch.position);

                            // Если больше допустимого то все ок, перемещаем камеру и ставим признак
                            if (Mathf.Abs(distance) >= _scrollThreshold)
                            {
                                _isScrollCamera = true;
                                ScrollController.Scroll(touch.deltaPosition, touch.position);
                            }
                        }
                    }
                }

                // Если это первый в цикле и у нас есть предыдущий не обрабатываем дальше
                if (index == 0 && _lastMO)
                    continue;

                // иначе мы переносим и обрабатываем обьекты заново
                foreach (RaycastResult result in results)
                {
                    // Only the first MovableObject hit decides. Because of the skip above, the
                    // first snapshot entry never replaces an object already tracked.
                    DRARITEC.Manipulation.Controllers.MovableObject mo =
                        result.gameObject.GetComponentInParent<DRARITEC.Manipulation.Controllers.MovableObject>();
                    if (mo)
                    {
                        // The same object needs nothing. A different one makes the previous object
                        // receive its pointer-up with the touch that selected it, so that finger's
                        // pointer data is used.
                        if (_lastMO == mo)
                            break;

                        // Отжимаем прошлый MO
                        if (_lastMO)
                            _lastMO.OnPointerUp(GetPointerData(_lastTouch));

                        // Сохраняем новый
                        _lastMO = mo;
                        _lastTouch = touch;
                        break;
                    }
                }
            }

            // У нас не одно касание
            if (InputController.Touches.Count != 1)
                _startPointDown = UnityEngine.Vector2.zero;

            // Кончились нажатия
            if (InputController.Touches.Count == 0)
            {
                // With no fingers left, every per-gesture field and both static flags are reset.
                // The start point was already reset above because the count is not one.
                _touches.Clear();
                _lastMO = null;

                if (_isScrollCamera)
                    _isScrollCamera = false;

                if (IsDragObject)
                    IsDragObject = false;

                if (IsSelectObject)
                    IsSelectObject = false;
            }
        }

        /// <summary>
        /// Returns true when any hit is on the UI layer. With no current EventSystem it returns
        /// false and leaves results untouched.
        /// </summary>
        private bool IsTouchUi(UnityEngine.Vector2 position, List<RaycastResult> results)
        {
            if (!EventSystem.current)
                return false;

            _pointerData.position = position;
            EventSystem.current.RaycastAll(_pointerData, results);

            return results.Count > 0 && results.Any(res => res.gameObject.layer == Layers.UI.LayerIndex);
        }

        /// <summary>
        /// Turns both the assigned EventSystem and input module on or off together.
        /// </summary>
        public void EnableTouch(bool isEnable)
        {
            _eventSystem.enabled = isEnable;
            _standaloneInputModuleCustom.enabled = isEnable;
        }

        private PointerEventData GetPointerData(UnityEngine.Touch touch)
        {
            // Получаем его pointerEvent, только так дается перемещение каждого пальца!!!
            int pointerID = touch.fingerId;
            return _standaloneInputModuleCustom.GetLastPointerEventDataPublic(pointerID);
        }

        /// <summary>
        /// Sends a pointer-up to the MovableObject of each raycast hit under every current finger
        /// not over UI, once per such hit.
        /// </summary>
        public void EndDrag()
        {
            foreach (UnityEngine.Touch touch in InputController.Touches)
            {
                // Получаем его pointerEvent, только так дается перемещение каждого пальца!!!
                PointerEventData pointerData = GetPointerData(touch);

                List<RaycastResult> results = new List<RaycastResult>();
                if (!IsTouchUi(touch.position, results))
                {
                    foreach (RaycastResult result in results)
                    {
                        DRARITEC.Manipulation.Controllers.MovableObject mo =
                            result.gameObject.GetComponentInParent<DRARITEC.Manipulation.Controllers.MovableObject>();
                        if (mo)
                        {
                            mo.OnPointerUp(pointerData);
                        }
                    }
                }
            }
        }
    }
}
