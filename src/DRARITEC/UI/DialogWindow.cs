using UnityEngine;
using UnityEngine.UI;

namespace DRARITEC.UI
{
    /// <summary>
    /// Message window that <see cref="UIController.OpenDialog"/> opens.
    /// </summary>
    public class DialogWindow : Window
    {
        [SerializeField]
        private Text _title;
        [SerializeField]
        private Text _message;
        /// <summary>
        /// Labels of the dialog's buttons; those without a given label are hidden.
        /// </summary>
        [SerializeField]
        private Text[] _buttonTexts;

        public void Show(string title, string message, string[] buttons)
        {
            _title.text = title;
            _message.text = message;
            for (int i = 0; i < _buttonTexts.Length; i++)
            {
                bool used = i < buttons.Length;
                _buttonTexts[i].gameObject.SetActive(used);
                if (used)
                {
                    _buttonTexts[i].text = buttons[i];
                }
            }
        }
    }
}
