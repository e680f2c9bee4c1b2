/*
 * Exception type for the animation utilities, with the three usual constructors passing message
 * and inner exception to Exception.
 */
using System;

namespace DRARITEC.Unity.AnimationUtils
{
    public class AnimationException : Exception
    {
        public AnimationException() { }

        public AnimationException(string message)
            : base(message) { }

        public AnimationException(string message, Exception innerException)
            : base(message, innerException) { }
    }
}
