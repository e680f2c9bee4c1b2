using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DRARITEC.UI
{
    /// <summary>
    /// Root of the game's UI: opens windows from its prefabs on top of the other UI and hosts the
    /// banner windows.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class UIController : MonoBehaviour
    {
        /// <summary>
        /// The windows that can be opened, found by their object's name.
        /// </summary>
        [SerializeField]
        private List<Window> _windowPrefabs;

        /// <summary>
        /// Set by the start once the first scene's state is loaded; saving waits for it.
        /// </summary>
        public bool GameIsLoad { get; set; }

        /// <summary>
        /// Opens a new copy of the window prefab with this name.
        /// </summary>
        public Window OpenWindow(string name)
        {
            Window window = Instantiate(_windowPrefabs.First(w => w.name == name), transform);
            window.name = name;
            window.transform.SetAsLastSibling();
            window.gameObject.SetActive(true);
            return window;
        }

        /// <summary>
        /// Opens the "DialogWindow" with a title, a message and the labels of its buttons.
        /// </summary>
        public DialogWindow OpenDialog(string title, string message, params string[] buttons)
        {
            var dialog = OpenWindow("DialogWindow") as DialogWindow;
            if (dialog != null)
            {
                dialog.Show(title, message, buttons);
            }
            return dialog;
        }

        /// <summary>
        /// Puts a banner window, made elsewhere, under the UI root on top of the other windows.
        /// </summary>
        public void AddBannerWindow(Window window)
        {
            window.transform.SetParent(transform, false);
            window.transform.SetAsLastSibling();
        }
    }
}
