using DRARITEC.Manipulation.Controllers;
using UnityEngine;
using UnityEngine.UI;

namespace DRARITEC.Hint
{
    /// <summary>
    /// A hint popup over its owner. The prefab is saved hidden: the popup is visible while its
    /// object is active, hides itself after _lifetime seconds or when its data is satisfied.
    /// </summary>
    public class Hint : MonoBehaviour
    {
        [SerializeField] private Image _spriteHint;
        [SerializeField] private Animator _actionHint;
        [SerializeField] private float _lifetime = 5f;
        private string _id;
        private HintData _data;
        private float _shownTime;

        /// <summary>
        /// The still picture of the hint.
        /// </summary>
        public Image SpriteHint => _spriteHint;

        /// <summary>
        /// The animated form, used instead of the picture for animated hints.
        /// </summary>
        public Animator ActionHint => _actionHint;

        /// <summary>
        /// Kept (only deactivated) on Hide instead of destroyed.
        /// </summary>
        public bool DontDestroy { private get; set; }

        public HintData Data
        {
            get { return _data; }
            set
            {
                if (_data != null)
                {
                    _data.Satisfied -= Hide;
                }
                _data = value;
                if (_data != null)
                {
                    _data.Satisfied += Hide;
                }
            }
        }

        /// <summary>
        /// The character the hint is shown to; kept in its data.
        /// </summary>
        public CharacterMovableObject Owner
        {
            get { return _data.Owner; }
            set { _data.Owner = value; }
        }

        public bool IsVisible => gameObject.activeSelf;

        public void SetId(string id, Sprite icon)
        {
            _id = id;
            _spriteHint.sprite = icon;
        }

        public string GetId()
        {
            return _id;
        }

        public void Show()
        {
            _shownTime = 0;
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            if (DontDestroy)
            {
                gameObject.SetActive(false);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void Update()
        {
            if (Owner)
            {
                transform.position = Camera.main.WorldToScreenPoint(Owner.transform.position);
            }
            _shownTime += Time.deltaTime;
            if (_shownTime >= _lifetime)
            {
                Hide();
            }
        }
    }
}
