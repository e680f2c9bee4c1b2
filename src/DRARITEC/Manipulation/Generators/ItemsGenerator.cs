using System;
using DRARITEC.Manipulation.Controllers;
using DRARITEC.Spawn;
using UnityDI;
using UnityDI.SceneObjectBinding;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DRARITEC.Manipulation.Generators
{
    /// <summary>
    /// Spawns a new copy of its item at the spawn point on every tap, while the item's limit
    /// allows it.
    /// </summary>
    public class ItemsGenerator : SceneObject, IPointerClickHandler
    {
        [SerializeField] private string _itemName;
        [SerializeField] private Transform _spawnPoint;

        [Dependency] public MovableObjectSpawner Spawner { private get; set; }

        public event Action<MovableObject> OnGeneratedCallback;

        public void OnPointerClick(PointerEventData eventData)
        {
            var item = Spawner.Spawn(_itemName, _spawnPoint.position, Quaternion.identity, true, SpawnReason.Generator);
            if (item != null)
            {
                OnGeneratedCallback?.Invoke(item);
            }
        }
    }
}
