using System.Collections.Generic;
using DRARITEC.Manipulation.Controllers;
using DRARITEC.State;
using UnityDI;
using UnityDI.SceneObjectBinding;
using UnityEngine;

namespace DRARITEC.Spawn
{
    /// <summary>
    /// Creates movable objects by name from the scene's prefabs, gives them their ids and reports
    /// them to the ObjectIndexer; despawning reports and destroys them.
    /// </summary>
    public class MovableObjectSpawner : SceneObject
    {
        [SerializeField]
        private List<MovableObject> _prefabs = new List<MovableObject>();

        [Dependency]
        public ObjectIndexer ObjectIndexer { private get; set; }

        /// <summary>
        /// Extra copies get new GUIDs and count against their item's limit: at the limit a
        /// releasable copy makes room, or nothing is spawned and this returns null. A restore
        /// (SpawnReason.Start) brings back what was saved without that check. Other objects get
        /// fresh GUIDs marked not extra. Null too for a name that has no prefab.
        /// </summary>
        public MovableObject Spawn(string objectName, Vector3 position, Quaternion rotation, bool extra, SpawnReason reason)
        {
            var prefab = _prefabs.Find(p => p.name == objectName);
            if (prefab == null)
            {
                Debug.LogError("No prefab for \"" + objectName + "\"");
                return null;
            }

            if (extra && reason != SpawnReason.Start && !ObjectIndexer.TryToRelease(objectName))
            {
                return null;
            }

            var movableObject = Instantiate(prefab);
            movableObject.name = objectName;
            movableObject.transform.position = position;
            movableObject.transform.rotation = rotation;
            if (extra)
            {
                ObjectIndexer.IndexMovableObject(movableObject, true);
            }
            else
            {
                movableObject.UniqueId = new UniqueId
                {
                    Name = objectName,
                    Guid = System.Guid.NewGuid().ToString(),
                    Extra = false
                };
                var index = 0;
                foreach (var part in movableObject.IterateStateSerializable())
                {
                    if (part != (IStateSerializable) movableObject)
                    {
                        ObjectIndexer.SetUniqueIdManually(movableObject, part, index);
                    }
                    index++;
                }
            }

            ObjectIndexer.OnSpawn(movableObject, reason);
            return movableObject;
        }

        /// <summary>
        /// Throws for an extra copy whose name was never counted (ObjectIndexer.OnDespawn).
        /// </summary>
        public void Despawn(MovableObject movableObject)
        {
            ObjectIndexer.OnDespawn(movableObject);
            movableObject.gameObject.SetActive(false);
            Destroy(movableObject.gameObject);
        }
    }
}
