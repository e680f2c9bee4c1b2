/*
 * Saves and restores per-scene state to PlayerPrefs as JSON. Save gathers movable and static
 * object state through DataCollector into a SceneState stored under a key built from the scene
 * name. Outside the AR scene it also stores the shared PanelState, and it always stores the save
 * time. Load re-indexes the scene through ObjectIndexer and reads the panel and every scene given
 * to Init. It then takes one of four restore paths through DataAcceptor: AR scene, empty panel, no
 * state for this scene, or stored state. Finally it sends ManualStart to the active SceneObjects.
 * Init must come before Load or Reset, since both iterate its scene list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRARITEC.Bears3;
using DRARITEC.Config;
using DRARITEC.Manipulation.Controllers;
using DRARITEC.Spawn;
using DRARITEC.UI;
using QuabeVia.Controller.Camera;
using Newtonsoft.Json;
using UnityDI;
using UnityDI.SceneObjectBinding;
using UnityEngine;
using Container = UnityDI.Container;

namespace DRARITEC.State
{
    public class PlayerPrefsStateSerializer : SceneObject, IStateSerializer
    {
        [Dependency]
        public UIController UiController { private get; set; }

        [Dependency]
        public ObjectIndexer ObjectIndexer { private get; set; }

        [Dependency]
        public Container Container { private get; set; }

        [Dependency]
        public IItemsConfig ItemsConfig { private get; set; }

        /// <summary>
        /// Both keys pass through SceneKey, so the panel is stored under "State_Panel", like a
        /// scene named Panel.
        /// </summary>
        public const string StateKey = "State";
        public const string PanelKey = "Panel";
        /// <summary>
        /// Written into every state. LoadScene rejects any state whose Format differs, and one
        /// rejected scene makes LoadScenes discard all scene states.
        /// </summary>
        public const int SaveFormat = 27;

        List<string> _allScenes;

        /// <summary>
        /// Save appends the scene name on every call, so a scene saved twice appears twice. Load's
        /// empty-panel branch clears it.
        /// </summary>
        readonly List<string> _dirtyScenes = new List<string>();

        /// <summary>
        /// Raised before anything is collected, so subscribers run before DataCollector reads the
        /// scene.
        /// </summary>
        public event Action Saving; 

        /// <summary>
        /// Set to true only when Load takes the empty-panel branch; Load resets it to false first.
        /// </summary>
        public bool IsClear { get; private set; }

        /// <summary>
        /// True when AllStates has no entry for the scene. AllStates must already be set, as Load
        /// does.
        /// </summary>
        public bool IsSceneClear(string sceneName)
        {
            SceneState state;
            ObjectIndexer.AllStates.TryGetValue(sceneName, out state);
            return state == null;
        }

        public void Init(List<string> allScenes)
        {
            _allScenes = allScenes;
        }


        public void Save(string currentScene)
        {
            // Calls made before the game has loaded only log a warning, and nothing is written.
            if (!UiController.GameIsLoad)
            {
                Debug.LogWarning("Игра еще не загрузилась чтобы вызывать сохранение!!!");
                return;
            }

            if (Saving != null)
            {
                Saving();
            }

            _dirtyScenes.Add(currentScene);
            // These three indexer lists are emptied before collection; AllARCharacters is left as
            // it is.
            ObjectIndexer.AllCharacters.Clear();
            ObjectIndexer.AllClothes.Clear();
            ObjectIndexer.AllARProps.Clear();

            var state = new SceneState(SaveFormat);
            var panelState = ObjectIndexer.PanelState;
            // The previous save's panel groups are dropped before DataCollector fills the panel
            // for this save.
            if (panelState != null)
            {
                panelState.GroupStates.Clear();
            }
            DataCollector.CollectMovableObjects(currentScene, state.GroupStates, panelState);
            DataCollector.CollectStaticObjects(currentScene, state.ObjectStates);
            var scrollController = FindObjectOfType<BaseScrollController>();
            if (scrollController != null)
            {
                state.ScrollPosition = new SerializedVector3(scrollController.transform.position);
            }

            var json = JsonConvert.SerializeObject(state);
            // A null panel serializes to the JSON text null. LoadScene treats that as unusable, so
            // Load then starts from a new PanelState.
            var panelJson = JsonConvert.SerializeObject(panelState);
            
               

           
            PlayerPrefs.SetString(PlayerPrefsStateSerializerHelper.SceneKey(currentScene), json);
            // Saving in the AR scene leaves the stored panel untouched.
            if (currentScene != Scenes.LOC_ARKIT.ToString())
            {
                PlayerPrefs.SetString(PlayerPrefsStateSerializerHelper.SceneKey(PanelKey), panelJson);
            }
         
            

            // Whole seconds since the Unix epoch in UTC, truncated by the int cast.
            var savedDate = (int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
            PlayerPrefs.SetInt("SaveDate", savedDate);

            // Writes all pending PlayerPrefs changes to storage.
            PlayerPrefs.Save();
        }
        
        public void Load(string currentScene)
        {
            var movableObjectSpawner = this.Container.Resolve<MovableObjectSpawner>();
            Debug.Log("Loading: " + currentScene);

            // Indexing comes first, so parts have GUIDs before any restore step matches objects to
            // saved state.
            ObjectIndexer.IndexScene();

            ObjectIndexer.PanelState = null;
            ObjectIndexer.AllStates = null;

            PanelState panelState;
            // The success flag is ignored. A missing, unparsable or wrong-format panel leaves null
            // here, which the next line replaces with an empty PanelState.
            PlayerPrefsStateSerializerHelper.LoadScene(PanelKey, out panelState);
            panelState = panelState ?? new PanelState(SaveFormat);
            ObjectIndexer.PanelState = panelState;

            ObjectIndexer.AllStates = PlayerPrefsStateSerializerHelper.LoadScenes(_allScenes);
            // Null means at least one scene failed parsing or the format check, and then every
            // scene's state is dropped, not only the bad one.
            if (ObjectIndexer.AllStates == null)
            {
                Debug.Log("INCOMPATIBLE SAVE. RESETTING");
                ObjectIndexer.AllStates = new Dictionary<string, SceneState>();
            }

            SceneState state;
            ObjectIndexer.AllStates.TryGetValue(currentScene, out state);

            IsClear = false;
            // AR movable objects are removed before any branch runs, whatever the scene.
            DataAcceptor.RemoveAllGameDesignerObjects(typeof(ArMovableObject));

            // The AR branch never reads this scene's stored state. It rebuilds the panel objects
            // and refills both AR lists from their ObjectInfo arrays.
            if (currentScene == Scenes.LOC_ARKIT.ToString())
            {
                // An empty character list or an empty clothes list is enough to count the panel as
                // empty.
                if (panelState.Characters.Count == 0 || panelState.Clothes.Count == 0)
                {
                    DataAcceptor.CreateRemainingGameObjects(ObjectIndexer.CharsInfo, ObjectIndexer.AllCharacters, movableObjectSpawner);
                    DataAcceptor.CreateRemainingGameObjects(ObjectIndexer.ClothInfo, ObjectIndexer.AllClothes, movableObjectSpawner);
                }
                else
                {
                    var currentGameObjects = FindObjectsOfType<MovableObject>().ToList();

                    DataAcceptor.CreateStoredObjectFromPanel(ObjectIndexer.PanelState.Characters, ObjectIndexer, movableObjectSpawner, currentGameObjects);
                    DataAcceptor.CreateStoredObjectFromPanel(ObjectIndexer.PanelState.Clothes, ObjectIndexer, movableObjectSpawner, currentGameObjects);
                    DataAcceptor.CreateStoredObjectsFromOtherScenes(ObjectIndexer.PanelState.Characters, ObjectIndexer, movableObjectSpawner, currentScene, currentGameObjects);
                    DataAcceptor.CreateStoredObjectsFromOtherScenes(ObjectIndexer.PanelState.Clothes, ObjectIndexer, movableObjectSpawner, currentScene, currentGameObjects);
                    DataAcceptor.CreateRemainingGameObjects(ObjectIndexer.CharsInfo, ObjectIndexer.AllCharacters, movableObjectSpawner);
                    DataAcceptor.CreateRemainingGameObjects(ObjectIndexer.ClothInfo, ObjectIndexer.AllClothes, movableObjectSpawner);
                }

                // The AR lists are emptied so that CreateRemainingGameObjects fills them from
                // scratch.
                ObjectIndexer.AllARCharacters.Clear();
                ObjectIndexer.AllARProps.Clear();
                DataAcceptor.CreateRemainingGameObjects(ObjectIndexer.CharsARInfo, ObjectIndexer.AllARCharacters, movableObjectSpawner);
                DataAcceptor.CreateRemainingGameObjects(ObjectIndexer.ARPropsInfo, ObjectIndexer.AllARProps, movableObjectSpawner);
            }
            else if (panelState.Characters.Count == 0 || panelState.Clothes.Count == 0)
            {
                IsClear = true;
                _dirtyScenes.Clear();
                DataAcceptor.BindDesignerObjects(typeof(CharacterMovableObject), ObjectIndexer.AllCharacters);
                DataAcceptor.CreateRemainingGameObjects(ObjectIndexer.CharsInfo, ObjectIndexer.AllCharacters, movableObjectSpawner);
                DataAcceptor.CreateRemainingGameObjects(ObjectIndexer.ClothInfo, ObjectIndexer.AllClothes, movableObjectSpawner);
            }
            else if (state == null)
            {
                DataAcceptor.BindDesignerObjectWithStoredObjectFromPanel(typeof(CharacterMovableObject), ObjectIndexer.PanelState.Characters, ObjectIndexer.AllCharacters, currentScene);
                DataAcceptor.BindDesignerObjectWithStoredObjectFromPanel(typeof(ClothMovableObject), ObjectIndexer.PanelState.Clothes, ObjectIndexer.AllClothes, currentScene);

                DataAcceptor.RemoveNotInitializedGameDesigner(typeof(CharacterMovableObject), ObjectIndexer.AllCharacters);
                DataAcceptor.RemoveNotInitializedGameDesigner(typeof(ClothMovableObject), ObjectIndexer.AllClothes);

                DataAcceptor.CreateStoredObjectFromPanel(ObjectIndexer.PanelState.Characters, ObjectIndexer, movableObjectSpawner, null);
                DataAcceptor.CreateStoredObjectFromPanel(ObjectIndexer.PanelState.Clothes, ObjectIndexer, movableObjectSpawner, null);
                DataAcceptor.CreateStoredObjectsFromOtherScenes(ObjectIndexer.PanelState.Characters, ObjectIndexer, movableObjectSpawner, currentScene, null);
                DataAcceptor.CreateStoredObjectsFromOtherScenes(ObjectIndexer.PanelState.Clothes, ObjectIndexer, movableObjectSpawner, currentScene, null);
                DataAcceptor.CreateRemainingGameObjects(ObjectIndexer.CharsInfo, ObjectIndexer.AllCharacters, movableObjectSpawner);
                DataAcceptor.CreateRemainingGameObjects(ObjectIndexer.ClothInfo, ObjectIndexer.AllClothes, movableObjectSpawner);
                DataAcceptor.CountExtraObjectsFromOtherScenes(ObjectIndexer, currentScene);

            }
            else
            {
                // A saved state exists. Designer-placed objects of all three types are removed so
                // that only stored objects are recreated.
                DataAcceptor.RemoveAllGameDesignerObjects(typeof(CharacterMovableObject));
                DataAcceptor.RemoveAllGameDesignerObjects(typeof(ClothMovableObject));
                DataAcceptor.RemoveAllGameDesignerObjects(typeof(ArMovableObject));
                DataAcceptor.RestoreStaticObjects(state);

                // Snapshot of the movable objects left after removal, passed to the creation steps
                // below.
                var currentGameObjects = FindObjectsOfType<MovableObject>().ToList();

                DataAcceptor.CreateStoredObjectFromCurrentScene(ObjectIndexer.PanelState.Characters, ObjectIndexer, movableObjectSpawner, currentScene, currentGameObjects);
                DataAcceptor.CreateStoredObjectFromCurrentScene(ObjectIndexer.PanelState.Clothes, ObjectIndexer, movableObjectSpawner, currentScene, currentGameObjects);
                DataAcceptor.CreateStoredObjectFromPanel(ObjectIndexer.PanelState.Characters, ObjectIndexer, movableObjectSpawner, currentGameObjects);
                DataAcceptor.CreateStoredObjectFromPanel(ObjectIndexer.PanelState.Clothes, ObjectIndexer, movableObjectSpawner, currentGameObjects);
                DataAcceptor.CreateStoredObjectsFromOtherScenes(ObjectIndexer.PanelState.Characters, ObjectIndexer, movableObjectSpawner, currentScene, currentGameObjects);
                DataAcceptor.CreateStoredObjectsFromOtherScenes(ObjectIndexer.PanelState.Clothes, ObjectIndexer, movableObjectSpawner, currentScene, currentGameObjects);
                DataAcceptor.CreateRemainingGameObjects(ObjectIndexer.CharsInfo, ObjectIndexer.AllCharacters, movableObjectSpawner);
                DataAcceptor.CreateRemainingGameObjects(ObjectIndexer.ClothInfo, ObjectIndexer.AllClothes, movableObjectSpawner);
                DataAcceptor.RestoreRemainingMovableObjects(ObjectIndexer, movableObjectSpawner, state);

                // Each filter below takes the previous step's result, so the order of the four
                // calls matters.
                var travel = DataAcceptor.RestoreMovableObjects(state, currentGameObjects);
                travel = DataAcceptor.RemoveGameDesignerObjectsInOtherScene(ObjectIndexer, travel);
								travel = DataAcceptor.RemoveGameDesignerObjectsExtraLimitIsReached(ObjectIndexer, travel, ItemsConfig);
                travel = DataAcceptor.RemoveGameDesignerObjectsConflictingInSlots(travel);
                DataAcceptor.CountExtraObjectsFromOtherScenes(ObjectIndexer, currentScene);

                
                // As in Save, a scene without a BaseScrollController has no scroll position.
                var scrollController = FindObjectOfType<BaseScrollController>();
                // Both the controller and a saved position are required before moving the scroll.
                if (scrollController != null && state.ScrollPosition != null)
                {
                    scrollController.transform.position = state.ScrollPosition.ToVector3();
                }
            }

            // Runs after every branch. DontRequireReceiver lets active SceneObjects without a
            // ManualStart method pass silently.
            var allSceneObjects = FindObjectsOfType<SceneObject>();
            
            foreach (var sceneObject in allSceneObjects)
            {
                sceneObject.SendMessage("ManualStart", SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// Deletes every listed scene's key and the panel key; the SaveDate entry is kept.
        /// </summary>
        public void Reset()
        {
            foreach (var scene in _allScenes)
            {
                PlayerPrefs.DeleteKey(PlayerPrefsStateSerializerHelper.SceneKey(scene));
            }

            PlayerPrefs.DeleteKey(PlayerPrefsStateSerializerHelper.SceneKey(PanelKey));
            PlayerPrefs.Save();
        }
    }

    public static class PlayerPrefsStateSerializerHelper
    {
        /// <summary>
        /// Returns true with a null result when nothing is stored. Returns false when the JSON
        /// cannot be parsed, parses to null or has another Format. Returns true with the state
        /// otherwise.
        /// </summary>
        public static bool LoadScene<T>(string sceneName, out T sceneStateOut) where T: SceneStateBase
        {
            sceneStateOut = null;
            var json = PlayerPrefs.GetString(SceneKey(sceneName), string.Empty);
            if (string.IsNullOrEmpty(json))
            {
                return true;
            }

            T state;
            try
            {
                state = JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception exception)
            {
                Debug.LogWarning("Can't parse saved state. Doing nothing");
                Debug.LogException(exception);
                return false;
            }
            if (state == null || state.Format != PlayerPrefsStateSerializer.SaveFormat)
            {
                return false;
            }

            sceneStateOut = state;
            return true;
        }

        /// <summary>
        /// Scenes with nothing stored are left out of the dictionary. A scene name listed twice
        /// with stored state makes Add throw ArgumentException.
        /// </summary>
        public static Dictionary<string, SceneState> LoadScenes(List<string> _allScenes)
        {
            var setDictionary = new Dictionary<string, SceneState>();
            foreach (var scene in _allScenes)
            {
                SceneState sceneState;
                var success = LoadScene(scene, out sceneState);
                if (!success) return null;
                if(sceneState != null)
                    setDictionary.Add(scene, sceneState);
            }
            return setDictionary;
        }

        /// <summary>
        /// The scene name "Kitchen" gives the key "State_Kitchen".
        /// </summary>
        public static string SceneKey(string sceneName)
        {
            return PlayerPrefsStateSerializer.StateKey + "_" + sceneName;
        }
    }
}
