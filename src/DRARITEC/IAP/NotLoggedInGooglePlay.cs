/*
 * An IAPException subtype that can only be built from a message.
 */
namespace DRARITEC.IAP
{
    public class NotLoggedInGooglePlay : IAPException
    {
        public NotLoggedInGooglePlay(string message) : base(message)
        {
        }
    }
}
