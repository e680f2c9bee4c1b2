using System;
using System.Collections.Generic;
using System.Linq;
using DRARITEC.Bears3;
using DRARITEC.Config;
using DRARITEC.Manipulation.Controllers;
using DRARITEC.Manipulation.Drop;
using DRARITEC.Spawn;
using DRARITEC.UI;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DRARITEC.State
{
    /// <summary>
    /// Puts a loaded save into the scene. Designer objects are the movable objects that the scene
    /// itself holds when it loads; the rest are created through the spawner.
    /// </summary>
    public static class DataAcceptor
    {
        public static void RemoveAllGameDesignerObjects(Type type)
        {
            foreach (var movableObject in FindAll(type))
            {
                Remove(movableObject);
            }
        }

        /// <summary>
        /// Every object of the infos that the target list lacks joins it: one already in the scene
        /// by that name, else a new one at the spawner.
        /// </summary>
        public static void CreateRemainingGameObjects(ObjectInfo[] infos, List<MovableObject> target, MovableObjectSpawner spawner)
        {
            foreach (var info in infos)
            {
                if (target.Any(mo => mo != null && mo.name == info.Name)) continue;
                var movableObject = Object.FindObjectsOfType<MovableObject>().FirstOrDefault(mo => mo.name == info.Name)
                                    ?? Spawn(info.Name, spawner, null);
                if (movableObject != null && !target.Contains(movableObject))
                {
                    target.Add(movableObject);
                }
            }
        }

        /// <summary>
        /// Objects that the panel state has in LOC_Panel, restored from the panel's groups.
        /// </summary>
        public static void CreateStoredObjectFromPanel(Dictionary<string, string> places, ObjectIndexer objectIndexer, MovableObjectSpawner spawner, List<MovableObject> currentGameObjects)
        {
            foreach (var name in NamesIn(places, place => place == Scenes.LOC_Panel.ToString()))
            {
                var movableObject = Spawn(name, spawner, currentGameObjects);
                var group = objectIndexer.PanelState.GroupStates.FirstOrDefault(g => g.Name == name);
                if (movableObject != null && group != null)
                {
                    Restore(movableObject, group);
                }
            }
        }

        /// <summary>
        /// Objects that are in other scenes, created here only to be shown in the panel.
        /// </summary>
        public static void CreateStoredObjectsFromOtherScenes(Dictionary<string, string> places, ObjectIndexer objectIndexer, MovableObjectSpawner spawner, string currentScene, List<MovableObject> currentGameObjects)
        {
            foreach (var name in NamesIn(places, place => place != currentScene && place != Scenes.LOC_Panel.ToString()))
            {
                Spawn(name, spawner, currentGameObjects);
            }
        }

        /// <summary>
        /// Objects that are in this scene; RestoreMovableObjects then restores them from its state.
        /// </summary>
        public static void CreateStoredObjectFromCurrentScene(Dictionary<string, string> places, ObjectIndexer objectIndexer, MovableObjectSpawner spawner, string currentScene, List<MovableObject> currentGameObjects)
        {
            foreach (var name in NamesIn(places, place => place == currentScene))
            {
                Spawn(name, spawner, currentGameObjects);
            }
        }

        public static void BindDesignerObjects(Type type, List<MovableObject> target)
        {
            foreach (var movableObject in FindAll(type).Where(mo => !target.Contains(mo)))
            {
                target.Add(movableObject);
            }
        }

        /// <summary>
        /// Binds the designer objects that the panel state has in this scene.
        /// </summary>
        public static void BindDesignerObjectWithStoredObjectFromPanel(Type type, Dictionary<string, string> places, List<MovableObject> target, string currentScene)
        {
            foreach (var movableObject in FindAll(type).Where(mo => !target.Contains(mo)))
            {
                string place;
                if (places.TryGetValue(movableObject.name, out place) && place == currentScene)
                {
                    target.Add(movableObject);
                }
            }
        }

        public static void RemoveNotInitializedGameDesigner(Type type, List<MovableObject> target)
        {
            foreach (var movableObject in FindAll(type).Where(mo => !target.Contains(mo)))
            {
                Remove(movableObject);
            }
        }

        /// <summary>
        /// Extra copies saved in the other scenes count against their limits here too.
        /// </summary>
        public static void CountExtraObjectsFromOtherScenes(ObjectIndexer objectIndexer, string currentScene)
        {
            foreach (var sceneState in objectIndexer.AllStates.Where(kv => kv.Key != currentScene))
            {
                foreach (var group in sceneState.Value.GroupStates.Where(g => g.Extra))
                {
                    objectIndexer.IncrementCount(group.Name);
                }
            }
        }

        public static void RestoreStaticObjects(SceneState state)
        {
            foreach (var objectState in state.ObjectStates)
            {
                var serializable = ObjectIndexer.GetStaticObjectById(objectState.Key) as IStateSerializable;
                if (serializable != null)
                {
                    serializable.State = objectState.Value;
                }
            }
        }

        /// <summary>
        /// Spawns the saved objects that the scene doesn't hold (extra copies, objects brought
        /// here), leaving out the characters and clothes that the panel state places.
        /// </summary>
        public static void RestoreRemainingMovableObjects(ObjectIndexer objectIndexer, MovableObjectSpawner spawner, SceneState state)
        {
            var present = Object.FindObjectsOfType<MovableObject>();
            foreach (var group in state.GroupStates)
            {
                if (objectIndexer.PanelState.Characters.ContainsKey(group.Name) ||
                    objectIndexer.PanelState.Clothes.ContainsKey(group.Name) ||
                    present.Any(mo => Matches(mo, group)))
                {
                    continue;
                }

                var movableObject = spawner.Spawn(group.Name, spawner.transform.position, Quaternion.identity, group.Extra, SpawnReason.Start);
                if (movableObject != null)
                {
                    Restore(movableObject, group);
                }
            }
        }

        /// <summary>
        /// Restores each object that has a saved group (by GUID, or a character or cloth by name).
        /// Returns the designer objects that the save doesn't hold; the characters and clothes
        /// here were all created from the panel state and are left out.
        /// </summary>
        public static UnsavedDesignerObjects RestoreMovableObjects(SceneState state, List<MovableObject> currentGameObjects)
        {
            var unsaved = new UnsavedDesignerObjects();
            var groups = state.GroupStates.ToList();
            var objects = currentGameObjects.Where(mo => mo != null && mo.gameObject.activeInHierarchy).ToList();
            var pairs = new List<KeyValuePair<MovableObject, MovableObjectState>>();
            // GUIDs first, so that a name never takes the group of another object's GUID.
            foreach (var byGuid in new[] {true, false})
            {
                foreach (var movableObject in objects.ToList())
                {
                    var group = groups.FirstOrDefault(g => byGuid ? g.Guid == movableObject.UniqueId.Guid : Matches(movableObject, g));
                    if (group == null) continue;
                    groups.Remove(group);
                    objects.Remove(movableObject);
                    pairs.Add(new KeyValuePair<MovableObject, MovableObjectState>(movableObject, group));
                }
            }

            foreach (var pair in pairs)
            {
                var slot = Restore(pair.Key, pair.Value);
                if (slot != null)
                {
                    unsaved.WaitingForSlot.Add(new KeyValuePair<MovableObject, SlotDropDetector>(pair.Key, slot));
                }
            }

            unsaved.Objects.AddRange(objects.Where(mo => !(mo is CharacterMovableObject) && !(mo is ClothMovableObject)));
            return unsaved;
        }

        /// <summary>
        /// Removes those that another scene's save or the panel holds: they were carried there.
        /// </summary>
        public static UnsavedDesignerObjects RemoveGameDesignerObjectsInOtherScene(ObjectIndexer objectIndexer, UnsavedDesignerObjects unsaved)
        {
            var currentScene = objectIndexer.SceneController.CurrentScene;
            var elsewhere = objectIndexer.AllStates.Where(kv => kv.Key != currentScene)
                .SelectMany(kv => kv.Value.GroupStates)
                .Concat(objectIndexer.PanelState.GroupStates)
                .Select(g => g.Guid)
                .ToList();
            return unsaved.RemoveWhere(mo => elsewhere.Contains(mo.UniqueId.Guid));
        }

        /// <summary>
        /// Removes those whose item already has GenerateMax extra copies.
        /// </summary>
        public static UnsavedDesignerObjects RemoveGameDesignerObjectsExtraLimitIsReached(ObjectIndexer objectIndexer, UnsavedDesignerObjects unsaved, IItemsConfig itemsConfig)
        {
            return unsaved.RemoveWhere(mo =>
            {
                var generateMax = itemsConfig.GetItemInfo(mo.name).GenerateMax;
                return generateMax != 0 && objectIndexer.CountOfExtraElement(mo.name) >= generateMax;
            });
        }

        /// <summary>
        /// Removes those holding a slot that a restored object was saved in, and puts that object
        /// into the slot.
        /// </summary>
        public static UnsavedDesignerObjects RemoveGameDesignerObjectsConflictingInSlots(UnsavedDesignerObjects unsaved)
        {
            foreach (var waiting in unsaved.WaitingForSlot)
            {
                var slot = waiting.Value;
                var holder = slot.AttachedMovableObject;
                if (holder != null && unsaved.Objects.Contains(holder))
                {
                    unsaved.RemoveWhere(mo => mo == holder);
                    holder = null;
                }
                if (holder == null || !holder.gameObject.activeInHierarchy)
                {
                    slot.TryDrop(waiting.Key);
                }
            }
            return unsaved;
        }

        static IEnumerable<MovableObject> FindAll(Type type)
        {
            return Object.FindObjectsOfType<MovableObject>().Where(type.IsInstanceOfType).ToList();
        }

        static IEnumerable<string> NamesIn(Dictionary<string, string> places, Func<string, bool> where)
        {
            return places.Where(kv => where(kv.Value)).Select(kv => kv.Key).ToList();
        }

        /// <summary>
        /// By GUID; a character or cloth, created with a new GUID, also by name.
        /// </summary>
        static bool Matches(MovableObject movableObject, MovableObjectState group)
        {
            return movableObject.UniqueId.Guid == group.Guid ||
                   ((movableObject is CharacterMovableObject || movableObject is ClothMovableObject) &&
                    !group.Extra && movableObject.name == group.Name);
        }

        /// <summary>
        /// The object of that name from the list of current objects, or a new one at the spawner
        /// that joins the list.
        /// </summary>
        static MovableObject Spawn(string name, MovableObjectSpawner spawner, List<MovableObject> currentGameObjects)
        {
            var movableObject = currentGameObjects == null
                ? null
                : currentGameObjects.FirstOrDefault(mo => mo != null && mo.gameObject.activeInHierarchy && mo.name == name);
            if (movableObject != null) return movableObject;
            movableObject = spawner.Spawn(name, spawner.transform.position, Quaternion.identity, false, SpawnReason.Start);
            if (movableObject != null && currentGameObjects != null)
            {
                currentGameObjects.Add(movableObject);
            }
            return movableObject;
        }

        /// <summary>
        /// Sets the saved ids and states of the object's parts, in order, and puts it into its
        /// saved slot when that is free. Returns the slot when another object holds it.
        /// </summary>
        static SlotDropDetector Restore(MovableObject movableObject, MovableObjectState group)
        {
            var parts = movableObject.IterateStateSerializable().ToList();
            for (var i = 0; i < parts.Count && i < group.Parts.Count; i++)
            {
                var saved = group.Parts[i];
                if (saved.Guid != null)
                {
                    parts[i].UniqueId = new UniqueId
                    {
                        Name = ((Component) parts[i]).name,
                        Guid = saved.Guid,
                        Extra = group.Extra
                    };
                }
                if (saved.State != null)
                {
                    parts[i].State = saved.State;
                }
            }

            if (group.SlotGuid == null) return null;
            var slot = Object.FindObjectsOfType<SlotDropDetector>()
                .FirstOrDefault(s => s.UniqueId != null && s.UniqueId.Guid == group.SlotGuid);
            if (slot == null || movableObject.Slot == slot) return null;
            if (slot.AttachedMovableObject != null) return slot;
            slot.TryDrop(movableObject);
            return null;
        }

        /// <summary>
        /// Lets go of its slot, then is destroyed; inactive at once, so the Find calls of the same
        /// load no longer see it.
        /// </summary>
        internal static void Remove(MovableObject movableObject)
        {
            var slot = movableObject.Slot;
            if (slot != null) slot.Reject();
            movableObject.gameObject.SetActive(false);
            Object.Destroy(movableObject.gameObject);
        }
    }

    /// <summary>
    /// The designer objects of a scene that its save doesn't hold, passed along the clean-up
    /// steps of a load, with the restored objects waiting for a slot that another object holds.
    /// </summary>
    public class UnsavedDesignerObjects
    {
        public readonly List<MovableObject> Objects = new List<MovableObject>();

        public readonly List<KeyValuePair<MovableObject, SlotDropDetector>> WaitingForSlot =
            new List<KeyValuePair<MovableObject, SlotDropDetector>>();

        internal UnsavedDesignerObjects RemoveWhere(Func<MovableObject, bool> match)
        {
            foreach (var movableObject in Objects.Where(match).ToList())
            {
                DataAcceptor.Remove(movableObject);
                Objects.Remove(movableObject);
            }
            return this;
        }
    }
}
