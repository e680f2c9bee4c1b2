using System;
using System.Collections.Generic;

namespace DRARITEC.IAP
{
    /// <summary>
    /// One restore: the store replays the owned purchases (each validated on its own), then reports
    /// its end. RestoreFinsihed comes once both the store and every validation are done.
    /// </summary>
    internal class PurchaseRestorer
    {
        private readonly HashSet<ProductWrapper> _validating = new HashSet<ProductWrapper>();
        private bool? _storeResult;

        public event Action<bool> RestoreFinsihed;

        public void OnTransactionsRestored(bool success)
        {
            _storeResult = success;
            FinishIfDone();
        }

        public void PurchaseValidationStarted(ProductWrapper product)
        {
            _validating.Add(product);
        }

        public void PurchaseValidationFinished(ProductWrapper product, bool success)
        {
            _validating.Remove(product);
            FinishIfDone();
        }

        private void FinishIfDone()
        {
            if (_storeResult.HasValue && _validating.Count == 0 && RestoreFinsihed != null)
            {
                RestoreFinsihed(_storeResult.Value);
            }
        }
    }
}
