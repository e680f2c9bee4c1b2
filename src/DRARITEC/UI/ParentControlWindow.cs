using System;
using UnityEngine;
using UnityEngine.UI;

namespace DRARITEC.UI
{
    using Localization = UnityUi.Localization.Localization;

    /// <summary>
    /// Parental gate: asks a multiplication that a parent answers before a banner opens its page.
    /// </summary>
    public class ParentControlWindow : Window
    {
        [SerializeField]
        private Text _question;

        private int _answer;

        /// <summary>
        /// Raised when the right answer is given.
        /// </summary>
        public event Action AgeConfirmed;

        /// <summary>
        /// Shows a new question: two factors from 2 to 9.
        /// </summary>
        public void ShowParentalControl()
        {
            int first = UnityEngine.Random.Range(2, 10);
            int second = UnityEngine.Random.Range(2, 10);
            _answer = first * second;
            _question.text = Localization.Format("PARENTAL_QUESTION", first, second);
        }

        /// <summary>
        /// The answer field's end of edit: the right product confirms the age; any answer closes the
        /// window.
        /// </summary>
        public void Answer(string text)
        {
            int value;
            if (int.TryParse(text, out value) && value == _answer && AgeConfirmed != null)
            {
                AgeConfirmed();
            }
            Close();
        }
    }
}
