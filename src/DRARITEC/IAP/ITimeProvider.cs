using System;

namespace DRARITEC.IAP
{
    /// <summary>
    /// Current time for subscription checks.
    /// </summary>
    public interface ITimeProvider
    {
        DateTime GetUtcNow();
    }

    /// <summary>
    /// The device's clock.
    /// </summary>
    public class SystemTimeProvider : ITimeProvider
    {
        public DateTime GetUtcNow()
        {
            return DateTime.UtcNow;
        }
    }
}
