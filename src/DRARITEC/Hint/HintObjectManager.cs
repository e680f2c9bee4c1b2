using System.Collections;
using UnityEngine;

namespace DRARITEC.Hint
{
    /// <summary>
    /// Creates the object a hint needs (e.g. food for a consume hint) and removes it after its
    /// lifetime.
    /// </summary>
    public class HintObjectManager : MonoBehaviour
    {
        [SerializeField] private GameObject _objectPrefab;

        /// <summary>
        /// The name the created object gets.
        /// </summary>
        public string NameObject => _objectPrefab.name;

        public void CreateObject(float lifetime)
        {
            var createdObject = Instantiate(_objectPrefab, transform);
            createdObject.name = NameObject;
            StartCoroutine(RemoveAfter(createdObject, lifetime));
        }

        private IEnumerator RemoveAfter(GameObject createdObject, float lifetime)
        {
            yield return new WaitForSeconds(lifetime);
            Destroy(createdObject);
            HintManager.TempObjects.Remove(NameObject);
        }
    }
}
