// Stands in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security): Obfuscator decodes
// nothing and AppleValidator refuses every receipt (it holds no Apple root certificate), unless a test's
// own call sets AppleValidator.StandInAnswer, which Validate then returns for non-empty data.
using System;

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message)
        {
        }
    }

    public class InvalidReceiptDataException : IAPSecurityException
    {
        public InvalidReceiptDataException() : base("Invalid receipt data")
        {
        }
    }

    public static class Obfuscator
    {
        /// <summary>Decodes nothing: the stand-in holds no key.</summary>
        public static byte[] DeObfuscate(byte[] data, int[] order, int key) => new byte[0];
    }

    public class AppleInAppPurchaseReceipt
    {
        public AppleInAppPurchaseReceipt(string productID, DateTime subscriptionExpirationDate)
        {
            this.productID = productID;
            this.subscriptionExpirationDate = subscriptionExpirationDate;
        }

        public string productID { get; }

        public DateTime subscriptionExpirationDate { get; }
    }

    public class AppleReceipt
    {
        public AppleReceipt(params AppleInAppPurchaseReceipt[] inAppPurchaseReceipts)
        {
            this.inAppPurchaseReceipts = inAppPurchaseReceipts;
        }

        public AppleInAppPurchaseReceipt[] inAppPurchaseReceipts { get; }
    }

    public class AppleValidator
    {
        /// <summary>The stand-in's own: the receipt a test's call lets Validate return (null: refuse all).</summary>
        public static AppleReceipt StandInAnswer;

        static AppleValidator()
        {
            Engine.Resetting += () => StandInAnswer = null;
        }

        public AppleValidator(byte[] appleRootCertificate)
        {
        }

        public AppleReceipt Validate(byte[] receiptData)
        {
            if (receiptData == null || receiptData.Length == 0 || StandInAnswer == null)
            {
                throw new InvalidReceiptDataException();
            }
            return StandInAnswer;
        }
    }
}
