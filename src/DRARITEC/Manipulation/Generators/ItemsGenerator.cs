using System;
using DRARITEC.Manipulation.Controllers;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DRARITEC.Manipulation.Generators
{
    /// <summary>
    /// Makes a copy of its item at the spawn point on every tap.
    /// </summary>
    public class ItemsGenerator : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private MovableObject _itemPrefab;
        [SerializeField] private Transform _spawnPoint;

        public event Action<MovableObject> OnGeneratedCallback;

        public void OnPointerClick(PointerEventData eventData)
        {
            var item = Instantiate(_itemPrefab);
            item.transform.position = _spawnPoint.position;
            OnGeneratedCallback?.Invoke(item);
        }
    }
}
