using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DRARITEC.InApp;
using DRARITEC.Manipulation.Controllers;
using DRARITEC.Manipulation.Drop;
using DRARITEC.State;
using UnityDI;
using UnityDI.SceneObjectBinding;
using UnityEngine;

namespace DRARITEC.UI
{
    /// <summary>
    /// Scrolling panel that keeps objects taken out of the game as a row of icons. It fills itself
    /// (Init) when the loaded state is restored (ManualStart), and takes the objects dropped on it.
    /// </summary>
    public class PanelScroll : SceneObject, IDropDetector
    {
        [SerializeField]
        private PanelIcon _iconPrefab;
        /// <summary>
        /// Parent of the icons; moved to scroll them.
        /// </summary>
        [SerializeField]
        private RectTransform _content;
        /// <summary>
        /// Given to the icons (their drag helper).
        /// </summary>
        [SerializeField]
        private GameObject _helper;
        /// <summary>
        /// Height at which the objects kept in the panel wait, out of the camera's view.
        /// </summary>
        [SerializeField]
        private float _offScreen = -3000f;
        /// <summary>
        /// Distance between two icons.
        /// </summary>
        [SerializeField]
        private float _iconStep = 150f;
        [SerializeField]
        private float _scrollDuration = 0.3f;

        protected List<PanelIcon> _icons = new List<PanelIcon>();

        [Dependency]
        public ObjectIndexer ObjectIndexer { get; set; }

        [Dependency]
        public SceneController SceneController { get; set; }

        [Dependency]
        public InAppPurchaseManager InAppManager { get; set; }

        public IEnumerable<PanelIcon> Icons
        {
            get
            {
                return _icons;
            }
        }

        /// <summary>
        /// Fills the panel from the panel state.
        /// </summary>
        public virtual void Init()
        {
        }

        /// <summary>
        /// Unity's Start; panels subscribe to the scene's parts here.
        /// </summary>
        public virtual void Start()
        {
        }

        /// <summary>
        /// Sent by the state serializer after it restored the scene.
        /// </summary>
        private void ManualStart()
        {
            Init();
        }

        /// <summary>
        /// Takes an object from the game into the panel: it waits off screen and gets an icon in the
        /// order of its sort index.
        /// </summary>
        public virtual bool TryToTransmitMovableObjectFromGame(MovableObject movableObject, bool isOpenPanel = true)
        {
            AddIcon(movableObject);
            if (isOpenPanel)
            {
                OpenPanel(movableObject);
            }
            return true;
        }

        /// <summary>
        /// An object let go over the panel is offered to it.
        /// </summary>
        public bool TryDrop(MovableObject movableObject)
        {
            return TryToTransmitMovableObjectFromGame(movableObject);
        }

        /// <summary>
        /// Scrolls the icons so that the target icon is at the panel's centre.
        /// </summary>
        public virtual IEnumerator ScrollTo(PanelIcon targetIcon)
        {
            float shift = transform.position.x - targetIcon.transform.position.x;
            _content.DOMoveX(_content.position.x + shift, _scrollDuration);
            yield return new WaitForSeconds(_scrollDuration);
        }

        /// <summary>
        /// Called when one of the icons is swiped.
        /// </summary>
        public virtual void OnScrollIcon()
        {
        }

        /// <summary>
        /// Shows the panel's icons; the object is the one dropped on the panel.
        /// </summary>
        public void OpenPanel(MovableObject movableObject)
        {
            _content.gameObject.SetActive(true);
        }

        /// <summary>
        /// Replaces the icons with those of the given objects, in their order.
        /// </summary>
        protected void Fill(List<MovableObject> movableObjects)
        {
            foreach (PanelIcon icon in _icons)
            {
                Destroy(icon.gameObject);
            }
            _icons.Clear();
            foreach (MovableObject movableObject in movableObjects)
            {
                AddIcon(movableObject);
            }
        }

        /// <summary>
        /// Scrolls the tapped panel by one icon and returns the scroll's tween.
        /// </summary>
        protected virtual Tween RecursiveScrollTap(PanelScroll tapPanel, PanelScroll panel, bool toRight)
        {
            float step = toRight ? -panel._iconStep : panel._iconStep;
            return panel._content.DOMoveX(panel._content.position.x + step, panel._scrollDuration);
        }

        private void AddIcon(MovableObject movableObject)
        {
            movableObject.transform.position = new Vector3(0f, _offScreen, 0f);

            PanelIcon icon = Instantiate(_iconPrefab, _content);
            icon.gameObject.SetActive(true);
            int index = _icons.FindIndex(i => i.MovableObject.SortIndex > movableObject.SortIndex);
            _icons.Insert(index < 0 ? _icons.Count : index, icon);
            icon.Init(movableObject, _helper, _offScreen, new ObjectsPanel(movableObject));

            for (int i = 0; i < _icons.Count; i++)
            {
                _icons[i].transform.localPosition = new Vector3(i * _iconStep, 0f, 0f);
            }
        }
    }
}
