using System;

namespace QuaroLor
{
    /// <summary>
    /// Age check that a banner asks for before it opens its page
    /// </summary>
    public interface IParentalControl
    {
        /// <summary>
        /// Fired when the parent passed the age check
        /// </summary>
        event Action AgeConfirmed;

        void ShowParentalControl();
    }
}
