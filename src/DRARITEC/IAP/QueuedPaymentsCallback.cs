namespace DRARITEC.IAP
{
    /// <summary>
    /// Called by the iOS plug-in when the App Store has queued payments.
    /// </summary>
    public delegate void QueuedPaymentsCallback();
}
