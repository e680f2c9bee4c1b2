using System;
using System.Collections;
using System.Linq;
using DRARITEC.Bears3;
using DRARITEC.Config;
using DRARITEC.Hint;
using DRARITEC.InApp;
using DRARITEC.Manipulation.Surface;
using DRARITEC.Spawn;
using DRARITEC.State;
using DRARITEC.UI;
using QuabeVia;
using QuaroLor;
using UnityDI;
using UnityDI.SceneObjectBinding;
using UnityEngine;

namespace DRARITEC
{
    /// <summary>
    /// The first scene's start. Its object is activated before the rest of the scene, so the
    /// container exists before any SceneObject awakes; Start then loads the saved state and sets
    /// hints, purchases and banners going.
    /// </summary>
    public class GameBootstrap : MonoBehaviour
    {
        [SerializeField]
        private Camera _mainCamera;

        [SerializeField]
        private UIController _uiController;

        [SerializeField]
        private ObjectIndexer _objectIndexer;

        [SerializeField]
        private PlayerPrefsStateSerializer _stateSerializer;

        [SerializeField]
        private MovableObjectSpawner _spawner;

        /// <summary>
        /// The scene's IPlaneManager (PlaneManager or EditorPlaneManager); none outside the AR scene.
        /// </summary>
        [SerializeField]
        private MonoBehaviour _planeManager;

        [SerializeField]
        private HintManager _hintManager;

        [SerializeField]
        private QuaroLorMain _quaroLorPrefab;

        private Container _container;

        public void Awake()
        {
            _container = new Container();
            SceneObject.SceneContainer = _container;
            _container.RegisterInstance(_container);
            _container.RegisterInstance(_mainCamera);
            _container.RegisterInstance(new ConfigManipulation());
            _container.RegisterType<IItemsConfig, ItemsConfig>();
            _container.RegisterInstance(new SceneController());
            _container.RegisterInstance(_uiController);
            _container.RegisterInstance(_objectIndexer);
            _container.RegisterInstance(_stateSerializer);
            _container.RegisterInstance(_spawner);
            _container.RegisterInstance(new InAppPurchaseManager());
            _container.RegisterType<ISurfaceFinder, SurfaceFinder>();
            if (_planeManager != null)
            {
                _container.RegisterInstance((IPlaneManager)_planeManager);
            }
        }

        private void Start()
        {
            var currentScene = _container.Resolve<SceneController>().CurrentScene;
            // Purchases start first: the panels ask for products when Load sends ManualStart.
            _container.Resolve<InAppPurchaseManager>().Init();
            _stateSerializer.Init(Enum.GetNames(typeof(Scenes)).Where(s => s != Scenes.LOC_Panel.ToString()).ToList());
            _stateSerializer.Load(currentScene);
            _uiController.GameIsLoad = true;
            if (QuaroLorMain.Instance == null && _quaroLorPrefab != null)
            {
                Instantiate(_quaroLorPrefab);
            }
            if (_hintManager != null && currentScene != Scenes.LOC_ARKIT.ToString())
            {
                StartCoroutine(LoadHintsAfterStart());
            }
        }

        /// <summary>
        /// In a scene with a plane manager, the plane at the screen's centre is looked for each
        /// frame while no plane is active, and made the active one as soon as it is found.
        /// </summary>
        private void Update()
        {
            var planeManager = _planeManager as IPlaneManager;
            if (_planeManager == null || planeManager.ActivePlane != null)
            {
                return;
            }
            planeManager.UpdateFocus();
            if (planeManager.DetectedPlane != null)
            {
                planeManager.ActivatePlane();
            }
        }

        /// <summary>
        /// HintManager reads what its own Start collected, so hints load a frame later.
        /// </summary>
        private IEnumerator LoadHintsAfterStart()
        {
            yield return null;
            _hintManager.LoadHints();
        }

        /// <summary>
        /// The game is saved when it goes to the background.
        /// </summary>
        private void OnApplicationPause(bool paused)
        {
            if (paused)
            {
                _stateSerializer.Save(_container.Resolve<SceneController>().CurrentScene);
            }
        }
    }
}
