using System;
using System.Collections;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace DRARITEC.IAP
{
    /// <summary>
    /// Asks the receipt validation server (its address is in Resources/Config/Server) whether a
    /// purchase is real. An error answer, or one whose "valid" isn't true, counts as not valid.
    /// </summary>
    internal class PurchaseValidator
    {
        private readonly string _validationAppId;
        private readonly string _baseUrl;

        public PurchaseValidator(string validationAppId)
        {
            _validationAppId = validationAppId;
            _baseUrl = (string)JObject.Parse(Resources.Load<TextAsset>("Config/Server").text)["BaseUrl"];
        }

        /// <summary>
        /// Tells whether the server can be reached.
        /// </summary>
        public void Ping(Action<bool> onResult)
        {
            var request = new UnityWebRequest(_baseUrl + "validation/ping");
            Run(request, () => onResult(request.error == null && request.responseCode == 200));
        }

        public void ValidatePurchase(ProductWrapper product, Action<bool> onResult)
        {
            string body = JsonConvert.SerializeObject(new
            {
                appId = _validationAppId,
                productId = product.Id,
                receipt = product.Product == null ? null : product.Product.receipt
            });
            var request = new UnityWebRequest(_baseUrl + "validation/validate", "POST", new DownloadHandlerBuffer(),
                new UploadHandlerRaw(Encoding.UTF8.GetBytes(body)));
            request.SetRequestHeader("Content-Type", "application/json");
            Run(request, () =>
            {
                bool valid = request.error == null && (bool?)JObject.Parse(request.downloadHandler.text)["valid"] == true;
                Debug.Log($"[IAP] Validation of {product.Id}: {(valid ? "valid" : "not valid")} {request.error}");
                onResult(valid);
            });
        }

        private static void Run(UnityWebRequest request, Action onDone)
        {
            // IAPManager lives for the whole game, so its coroutines outlast scene changes.
            ((IAPManager)IAPManager.Instance).StartCoroutine(Send(request, onDone));
        }

        private static IEnumerator Send(UnityWebRequest request, Action onDone)
        {
            yield return request.Send();
            onDone();
            request.Dispose();
        }
    }
}
