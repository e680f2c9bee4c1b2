/*
 * Fills the cloth panel from ObjectIndexer.PanelState.Clothes, a name-to-scene map seeded from
 * ClothInfo on first use, and shows only clothes whose stored scene is not the current one. It
 * also runs the crafting presentation. Both craft drop detectors raise CraftItem, which activates
 * the icon with that name, and ScrollTo follows the base scroll with an animation of the cloth
 * growing at screen centre and flying to its icon. Scrolling, by icon or by tap, hides the craft
 * hint holder. TryToTransmitMovableObjectFromGame returns clothes from the game into the panel and
 * destroys a copy whose name is already in the panel.
 */
using DG.Tweening;
using DRARITEC.Accessory;
using DRARITEC.Audio;
using DRARITEC.Bears3;
using DRARITEC.Config;
using DRARITEC.Manipulation.Controllers;
using DRARITEC.Manipulation.Drop;
using DRARITEC.UILibrary;
using QuabeVia.Manipulation;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace DRARITEC.UI
{
    /// <summary>
    /// Cloth panel controller.
    /// </summary>
    public class ClothPanel : PanelScroll
    {
        #region Field
        [SerializeField]
        private CraftDropDetector _craftDropDetectorButton;
        [SerializeField]
        private CraftDropDetector _craftDropDetectorPanel;
        [SerializeField]
        private CraftPanelHint _craftPanelHint;

        [SerializeField]
        private RectTransform _craftCloth;
        [SerializeField]
        private Image _craftPlate;
        [SerializeField]
        private Image _cloth;

        [SerializeField]
        private float _timeMoveCraftCloth = 1f;

        /// <summary>
        /// Init uses this order only when it is non-null and TempOrderScene equals the current
        /// scene; otherwise it uses the map's key order.
        /// </summary>
        static List<string> TempOrder = null;
        static string TempOrderScene = null;
        #endregion

        #region MonoBehaviour
        /// <summary>
        /// Initialization.
        /// </summary>
        public override void Init()
        {
            // Unlike the character panel, the map is seeded only when empty, and there is no
            // AR-specific reseeding.
            bool initFirst = ObjectIndexer.PanelState.Clothes.Count == 0;

            IEnumerable<string> currentOrder = null;
            if (initFirst)
            {
                foreach (ObjectInfo cloth in ObjectIndexer.ClothInfo)
                {
                    ObjectIndexer.PanelState.Clothes.Add(cloth.Name, cloth.OriginalScene);
                }
            }
            else
            {
                if (TempOrder != null && TempOrderScene == SceneController.CurrentScene)
                    currentOrder = TempOrder;
            }
            if (currentOrder == null)
                currentOrder = ObjectIndexer.PanelState.Clothes.Keys;
            List<MovableObject> movableObjects = new List<MovableObject>();
            int sort = 0;
            foreach (string clothName in currentOrder)
            {
                // Objects with LasSlot set are skipped; First throws if no other non-null object
                // has this name.
                MovableObject mo = ObjectIndexer.AllClothes.First(mo_ => mo_ != null && mo_.name == clothName && !mo_.LasSlot);
                mo.SetSortIndex(sort++);
                // Clothes whose stored scene is the current scene are already in the scene, so
                // they get no panel icon.
                if (ObjectIndexer.PanelState.Clothes[clothName] != SceneController.CurrentScene)
                {
                    movableObjects.Add(mo);
                }
            }

            Fill(movableObjects);

            // Subscribes after Fill so the handler reaches the icons that Fill created.
            foreach (PanelIcon item in Icons)
            {
                item.OnScrollIcon += OnScrollIcon;
            }
        }

        public override void Start()
        {
            base.Start();

            // Both detectors route to the same handler, so a drop on the button or on the panel
            // activates the icon the same way.
            _craftDropDetectorButton.CraftItem += CraftItem;
            _craftDropDetectorPanel.CraftItem += CraftItem;
        }

        public override bool TryToTransmitMovableObjectFromGame(MovableObject movableObject, bool isOpenPanel = true)
        {
            if (!(movableObject is ClothMovableObject))
            {
                if (isOpenPanel) OpenPanel(movableObject);
                return false;
            }

            // ItemCurrentFlags must equal ItemType.Cloth exactly; an object carrying extra flags
            // is refused.
            if (movableObject.ItemCurrentFlags != ItemType.Cloth)
                return false;

            if (movableObject.IsAttached)
                return false;

            // When the panel already has an icon with this name, the game copy is destroyed and
            // the call reports success without changing the map.
            if (_icons.Exists(i => i.MovableObject.name == movableObject.name))
            {
                Destroy(movableObject.gameObject);
                return true;
            }
            base.TryToTransmitMovableObjectFromGame(movableObject, true);
            ObjectInfo info = ObjectIndexer.GetInfo(movableObject.name, ObjectIndexer.ClothInfo);
            // The object is made visible before the info check, so it stays visible even when the
            // method returns false.
            movableObject.SetVisible(true);
            if (info == null)
                return false;
            ObjectIndexer.PanelState.Clothes[movableObject.name] = Scenes.LOC_Panel.ToString();
            ObjectIndexer.PanelState.OnClothSceneChanged(movableObject.name);
            return true;
        }

        /// <summary>
        /// Activate crafted item icon.
        /// </summary>
        /// <param name="nameIcon">Name icon.</param>
        private void CraftItem(string nameIcon)
        {
            // The icon is found by its movable object's name, which must equal the string the
            // craft detector raises.
            PanelIcon pi = _icons.Find(i => i.MovableObject.name == nameIcon);
            pi.Activate();
        }

        #endregion

        #region Private Methods

        public override IEnumerator ScrollTo(PanelIcon targetIcon)
        {
            yield return base.ScrollTo(targetIcon);

            // Timeline after the scroll: the cloth appears at screen centre at scale 0 and the
            // plate becomes opaque at once; after 0.5 s both scale to 2 over 0.3 s; 0.7 s later
            // the cloth moves to the icon and shrinks to 1 over _timeMoveCraftCloth while the
            // plate fades in 0.3 s.
            _cloth.overrideSprite = targetIcon.Sprite;
            _craftCloth.gameObject.SetActive(true);

            RectTransform crt = _cloth.GetComponent<RectTransform>();
            RectTransform cprt = _craftPlate.GetComponent<RectTransform>();
            RectTransform tirt = targetIcon.GetComponent<RectTransform>();

            // Screen centre in pixels, for example (960, 540) on a 1920×1080 screen.
            crt.position = new Vector2(Screen.width / 2f, Screen.height / 2f);
            _craftPlate.DOFade(1f, 0f);

            cprt.localScale = Vector3.zero;
            crt.localScale = Vector3.zero;
            SoundExtensions.Play(Sound.CraftCloth);
            yield return new WaitForSeconds(0.5f);
            cprt.DOScale(2f, 0.3f);
            crt.DOScale(2f, 0.3f);
            yield return new WaitForSeconds(0.7f);
            // The craft container is hidden only when the move tween completes, so it stays
            // visible for the whole flight.
            crt.DOMove(tirt.position, _timeMoveCraftCloth).OnComplete(() => _craftCloth.gameObject.SetActive(false));
            crt.DOScale(1f, _timeMoveCraftCloth);
            _craftPlate.DOFade(0f, 0.3f);
        }
        private void MoveToPanel()
        {

        }

        public override void OnScrollIcon()
        {
            base.OnScrollIcon();
            // Any icon scroll hides the craft hint holder.
            _craftPanelHint.CraftHolder.SetActive(false);
        }
        protected override Tween RecursiveScrollTap(PanelScroll tapPanel, PanelScroll panel, bool toRight)
        {
            // The base tween is returned unchanged, so callers can still chain on it after the
            // hint is hidden.
            var res = base.RecursiveScrollTap(tapPanel, panel, toRight);

            _craftPanelHint.CraftHolder.SetActive(false);
            return res;
        }
        #endregion
    }
}
