/*
 * Assigns unique IDs to the state-serializable parts of scene objects and tracks which movable
 * objects are currently spawned. IndexScene resets the counters, finds the scene's SceneConfig,
 * then walks every category child of the "PROPS", "CHARACTERS" and "STATIC" roots. Movable parts
 * take their GUIDs from SceneConfig, and static serializables get one only when they have none
 * yet. OnSpawn and OnDespawn keep the category lists in step and, for extra objects, the per-name
 * counts and the releasable list. The availability checks compare those counts with limits from
 * ItemsConfig. IndexScene must run before IndexMovableObject is called with extra false, because
 * that path reads the SceneConfig it finds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRARITEC.Bears3;
using DRARITEC.Config;
using DRARITEC.Generic.Extensions;
using DRARITEC.Manipulation.Controllers;
using DRARITEC.Spawn;
using DRARITEC.UI;
using UnityDI;
using UnityDI.SceneObjectBinding;
using UnityEngine;

namespace DRARITEC.State
{
    public class ObjectIndexer : SceneObject
    {
        /// <summary>
        /// Raised at the end of OnDespawn with the despawned object's name and its UniqueId.Extra
        /// flag.
        /// </summary>
        public delegate void OnObjectIndexerDelegateOnDespawn(string name, bool extra);

        /// <summary>
        /// Inspector-set descriptions of AR props, exposed read-only through ARPropsInfo; the other
        /// ObjectInfo arrays below work the same way for their categories.
        /// </summary>
        [SerializeField]
        private ObjectInfo[] _ARPropsInfo;

        [SerializeField]
        private ObjectInfo[] _charsARInfo;

        [SerializeField]
        private ObjectInfo[] _charsInfo;

        [SerializeField]
        private ObjectInfo[] _clothInfo;

        [NonSerialized] 
        public List<MovableObject> AllCharacters = new List<MovableObject>();

        [NonSerialized] 
        public List<MovableObject> AllARCharacters = new List<MovableObject>();

        [NonSerialized] 
        public List<MovableObject> AllClothes = new List<MovableObject>();

        [NonSerialized] 
        public List<MovableObject> AllARProps = new List<MovableObject>();

        /// <summary>
        /// Live extra objects per name. IncrementCount raises an entry on spawn and OnDespawn
        /// lowers it; CountOfExtraElement reads a missing key as zero.
        /// </summary>
        private readonly Dictionary<string, int> _extraQuantityTotal = new Dictionary<string, int>();

        /// <summary>
        /// Counts only extra objects spawned with SpawnReason.Start. IndexScene resets it, and
        /// OnDespawn does not lower it.
        /// </summary>
        private readonly Dictionary<string, int> _extraQuantityCurrentSceneOnStart = new Dictionary<string, int>();

        /// <summary>
        /// Spawned extra objects that implement IReleasableMO; TryToRelease picks from this list.
        /// </summary>
        private readonly List<IReleasableMO> _releasableMobjects = new List<IReleasableMO>();
        
        public event OnObjectIndexerDelegateOnDespawn OnObjectDespawnCallback;

        [Dependency]
        public SceneController SceneController { get; set; }

        [Dependency]
        public DRARITEC.Config.IItemsConfig ItemsConfig { private get; set; }

        public ObjectInfo[] ARPropsInfo
        {
            get { return _ARPropsInfo; }
        }

        public ObjectInfo[] CharsARInfo
        {
            get { return _charsARInfo; }
        }
        
        public ObjectInfo[] CharsInfo
        {
            get { return _charsInfo; }
        }
        
        
        
        public ObjectInfo[] ClothInfo
        {
            get { return _clothInfo; }
        }

        public PanelState PanelState { get; set; }

        public Dictionary<string, SceneState> AllStates { get; set; }

        /// <summary>
        /// Chooses the AR list only when the current scene name equals the text of
        /// Scenes.LOC_ARKIT.
        /// </summary>
        public List<MovableObject> GetAllChar
        {
            get
            {
                if (SceneController.CurrentScene == Scenes.LOC_ARKIT.ToString())
                {
                    return AllARCharacters;
                }
                return AllCharacters;
            }
        }

        SceneConfig SceneConfig { get; set; }

        /// <summary>
        /// The category lists are not cleared here, only the counters and the releasable list.
        /// SceneConfig is looked up before the roots are indexed, because indexing reads GUIDs from
        /// it.
        /// </summary>
        public void IndexScene()
        {
            _extraQuantityTotal.Clear();
            _extraQuantityCurrentSceneOnStart.Clear();
            _releasableMobjects.Clear();
            SceneConfig = FindObjectOfType<SceneConfig>();
            SetUniqueIndexesTo("PROPS");
            SetUniqueIndexesTo("CHARACTERS");
            SetUniqueIndexesTo("STATIC");
        }

        /// <summary>
        /// Linear scan over the active MovableObjects found by FindObjectsOfType; returns null when
        /// no Guid matches.
        /// </summary>
        public static MovableObject GetMovableObjectById(string id)
        {
            var movableObjects = FindObjectsOfType<MovableObject>();
            foreach (var movableObject in movableObjects)
            {
                if (id == movableObject.UniqueId.Guid)
                {
                    return movableObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when no active "STATIC" root exists or no serializable under it carries the
        /// given Guid.
        /// </summary>
        public static MonoBehaviour GetStaticObjectById(string id)
        {
            var staticRootObject = GameObject.Find("STATIC");
            if (!staticRootObject) return null;
            var staticSerializableObjects = staticRootObject.GetComponentsInChildren<IStateSerializable>();
            foreach (var staticSerializableObject in staticSerializableObjects)
            {
                if (id == staticSerializableObject.UniqueId.Guid)
                {
                    return (MonoBehaviour) staticSerializableObject;
                }
            }
            return null;
        }


        /// <summary>
        /// Unlike the Guid lookups, First throws InvalidOperationException when no active
        /// MovableObject has this name.
        /// </summary>
        public static MovableObject GetObjectByName(string name)
        {
            var mos = FindObjectsOfType<MovableObject>();
            return mos.First(mo => mo.name == name);
        }
        /// <summary>
        /// Returns the first entry whose Name matches exactly, or null when none does.
        /// </summary>
        public ObjectInfo GetInfo(string pname, ObjectInfo[] objects)
        {
            foreach (ObjectInfo objectInfo in objects)
            {
                if (objectInfo.Name == pname)
                {
                    return objectInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// Each direct child of the root is handled as a category. Movable indexing runs first, and
        /// static indexing then skips any serializable that already has a Guid. Returns null, after
        /// a warning, when the root is missing; IndexScene ignores the return value.
        /// </summary>
        GameObject SetUniqueIndexesTo(string root)
        {
            var goRoot = GameObject.Find(root);
            if (goRoot == null)
            {
                Debug.LogWarning("Can't find object \"" + root + "\"");
                return null;
            }
            var childrenCount = goRoot.transform.childCount;
            for (var i = 0; i < childrenCount; i++)
            {
                GameObject categoryGameObject = goRoot.transform.GetChild(i).gameObject;
                IndexMovableObjects(categoryGameObject); 
                IndexStaticObjects(categoryGameObject);
            }
            return goRoot;
        }

        void IndexMovableObjects(GameObject pgameObject)
        {
            var movableObjects = pgameObject.GetComponentsInChildren<MovableObject>();
            foreach (var movableObject in movableObjects)
            {
                IndexMovableObject(movableObject, false);
            }
        }

        // Применяет метод с параметрами "movableObject" и "extra" ко всем "IStateSerializer" нашего объекта
        public void IndexMovableObject(MovableObject movableObject, bool extra)
        {
            foreach (var stateSerializable in movableObject.IterateStateSerializable())
            {
                var stateSerializableSceneObject = stateSerializable as SceneObject;
                // Extra objects get a fresh random GUID on every call, so they never reuse one
                // stored in SceneConfig. Non-extra parts take SceneConfig's GUID, which can be
                // null.
                var objGuid = extra ? Guid.NewGuid().ToString() : SceneConfig.GetGuidForGameObject(stateSerializableSceneObject);
                // A missing GUID skips only this part; it keeps its previous UniqueId.
                if (objGuid == null)
                {
                    Debug.LogError("GUID IS NOT SET FOR " + stateSerializableSceneObject.name + "(" + stateSerializableSceneObject.GetType() + ") IN " + movableObject.name);
                    continue;
                }
                // The whole UniqueId is replaced, so Name, Guid and Extra always change together.
                stateSerializable.UniqueId = new UniqueId
                {
                    Name = stateSerializableSceneObject.name,
                    Guid = objGuid,
                    Extra = extra
                };
            }
        }

        /// <summary>
        /// Fills in only blank Guids, so running indexing again leaves already-identified statics
        /// unchanged.
        /// </summary>
        void IndexStaticObjects(GameObject pgameObject)
        {
            var staticSerializableObjects = pgameObject.GetComponentsInChildren<IStateSerializable>();
            foreach (var staticSerializableObject in staticSerializableObjects)
            {
                var uniqueid = staticSerializableObject.UniqueId;
                if (!String.IsNullOrEmpty(uniqueid.Guid)) continue;
                var staticSceneObject = staticSerializableObject as SceneObject;
                var objGuid = SceneConfig.GetGuidForGameObject(staticSceneObject);
                // As for the parts of movable objects, a missing GUID here skips only this one object.
                if (objGuid == null)
                {
                    Debug.LogError("GUID IS NOT SET FOR " + staticSceneObject.name + "(" + staticSceneObject.GetType() + ") IN " + pgameObject.name);
                    continue;
                }
                staticSerializableObject.UniqueId = new UniqueId
                {
                    Name = staticSceneObject.name,
                    Guid = objGuid,
                    Extra = false
                };
            }
        }

        /// <summary>
        /// Always issues a new random GUID and copies Extra from the owning movable object, so the
        /// part matches its owner's extra status.
        /// </summary>
        public void SetUniqueIdManually(MovableObject movableObject, IStateSerializable serializable, int index)
        {
            var serializableSceneObject = serializable as SceneObject;
            var objGuid = Guid.NewGuid().ToString();
            serializable.UniqueId = new UniqueId
            {
                Name = serializableSceneObject.name,
                Guid = objGuid,
                Extra = movableObject.UniqueId.Extra
            };
        }

        /// <summary>
        /// Strips everything up to and including the first slash before looking up the count, so
        /// "Props/Hat" reads the entry for "Hat". A missing entry leaves count at its default of 0.
        /// </summary>
        public int CountOfExtraElement(string item)
        {
            if (item.Contains("/"))
            {
                item = item.Substring(item.IndexOf("/") + 1);
            }
            int count;
            _extraQuantityTotal.TryGetValue(item, out count);
            return count;
        }

        public bool IsExtraElementAvailable(string item)
        {
            ItemInfo itemInfo = ItemsConfig.GetItemInfo(item);
            // A GenerateMax of 0 means no limit. With GenerateMax 3 and 3 live copies, 3 < 3 is
            // false, so no new copy is available.
            return itemInfo.GenerateMax != 0 ? CountOfExtraElement(item) < itemInfo.GenerateMax : true;
        }

        public bool IsCreationSubElementAvaiable(string item)
        {
            ItemInfo itemInfo = ItemsConfig.GetItemInfo(item);
            // Returns true when there is neither a limit nor any creations. Otherwise the live
            // counts of all creation keys are summed; with CreationLimit 2 and creations A and B
            // at one live copy each, the sum 2 is not below 2, so the result is false.
            if (itemInfo.CreationLimit == 0 && itemInfo.Creations.Count == 0) return true;
            int sum = itemInfo.Creations.Sum(creation => CountOfExtraElement(creation.Key));
            return sum < itemInfo.CreationLimit;
        }

        public bool IsNewElementAvailable(string item)
        {
            return IsExtraElementAvailable(item) && IsCreationSubElementAvaiable(item);
        }

        /// <summary>
        /// Returns true without releasing while the item's own limit still allows a new copy.
        /// Otherwise it looks for a releasable spawned copy with the same name; with release false
        /// it only reports whether one exists.
        /// </summary>
        public bool TryToRelease(string moName, bool release = true)
        {
            if (IsExtraElementAvailable(moName))
                return true;

            // Matches on the GameObject name, the same key the counts use, and keeps only objects
            // whose CanBeReleased is true.
            var matchingReleasableMOs = _releasableMobjects.Where(p => ((MovableObject) p).name == moName && p.CanBeReleased()).ToArray();
            if (!matchingReleasableMOs.Any())
                return false;

            if (!release)
                return true;

            // Among several eligible copies, a random one is released.
            var randomReleasable = matchingReleasableMOs.RandomElement(); 
            randomReleasable.Release();

            return true;
        }

        /// <summary>
        /// Adds one to the count stored under pname as given.
        /// </summary>
        public void IncrementCount(string pname)
        {
            _extraQuantityTotal[pname] = CountOfExtraElement(pname) + 1;
        }

        public int CountOfExtraElementCurrentSceneOnStart(string item)
        {
            int count;
            _extraQuantityCurrentSceneOnStart.TryGetValue(item, out count);
            return count;
        }

        void IncrementCountCurrentSceneOnStart(string pname)
        {
            _extraQuantityCurrentSceneOnStart[pname] = CountOfExtraElementCurrentSceneOnStart(pname) + 1;
        }

        /// <summary>
        /// The type checks are independent, so an object matching more than one type joins each
        /// matching list. Characters whose name starts with "CHA_AR_" go to the AR list.
        /// </summary>
        public void OnSpawn(MovableObject mobject, SpawnReason reason)
        {
            if (mobject is CharacterMovableObject)
            {
                if (mobject.name.StartsWith("CHA_AR_"))
                {
                    AllARCharacters.Add(mobject);
                }
                else
                {
                    AllCharacters.Add(mobject);
                }
            }

            if (mobject is ClothMovableObject)
            {
                AllClothes.Add(mobject);
            }

            if (mobject is ArMovableObject)
            {
                AllARProps.Add(mobject);
            }

            var uniqueid = mobject.UniqueId;
            // Non-extra objects stop here, so the counts and the releasable list track extra
            // objects only.
            if (!uniqueid.Extra)
            {
                return;
            }

            var releasableMo = mobject as IReleasableMO;
            if (releasableMo != null)
            {
                _releasableMobjects.Add(releasableMo);
            }

            // Counted by GameObject name; OnDespawn lowers the entry under the same name.
            IncrementCount(mobject.name);
            if (reason == SpawnReason.Start)
            {
                IncrementCountCurrentSceneOnStart(mobject.name);
            }
        }

        /// <summary>
        /// The callback fires for extra and non-extra objects alike. Only this instance leaves the
        /// lists, AR ones included.
        /// </summary>
        public void OnDespawn(MovableObject mobject)
        {
            // For extra objects, a name with no count entry makes the indexer throw
            // KeyNotFoundException. The UniqueId is logged and the exception rethrown, so the list
            // updates and the callback below are skipped.
            var uniqueid = mobject.UniqueId;
            if (uniqueid.Extra)
            {
                try
                {
                    var releasableMo = mobject as IReleasableMO;
                    if (releasableMo != null)
                    {
                       _releasableMobjects.Remove(releasableMo);
                    }
                    // An entry of 2 becomes 1; the entry is kept even when it drops to 0.
                    _extraQuantityTotal[mobject.name] = _extraQuantityTotal[mobject.name] - 1;
                }
                catch (Exception)
                {
                    Debug.Log(mobject.UniqueId);
                    throw;
                }
                
                
            }

            // List.Remove returns false without error for an absent item, so removing from both
            // character lists needs no prefix check.
            if (mobject is CharacterMovableObject)
            {
                AllCharacters.Remove(mobject);
                AllARCharacters.Remove(mobject);
            }

            if (mobject is ClothMovableObject)
            {
                AllClothes.Remove(mobject);
            }

            if (mobject is ArMovableObject)
            {
                AllARProps.Remove(mobject);
            }

            if (OnObjectDespawnCallback != null)
                OnObjectDespawnCallback(mobject.name, mobject.UniqueId.Extra);
        }
    }
}

namespace DRARITEC.UI
{
    /// <summary>
    /// Marked Serializable so Unity can fill the Inspector arrays above. GetInfo matches on Name.
    /// </summary>
    [Serializable]
    public class ObjectInfo
    {
        public string Name;
        public string OriginalScene;
    }
}
