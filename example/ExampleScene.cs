/*
 * Builds an inactive scene hierarchy in code and wires each component's private serialized fields
 * through reflection. Create resets Engine, loads the named scene and runs Build. The caller may
 * then add movables and GUIDs before calling Start. Start hands the collected GUIDs to
 * SceneConfig, activates the bootstrap, then the remaining roots in creation order, and steps
 * Engine once. Objects under Prefabs are never activated; they serve only as templates handed to
 * the spawner, the UI controller, the hint manager and the bootstrap.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DRARITEC;
using DRARITEC.Bears3;
using DRARITEC.Bears3.UI;
using DRARITEC.Config;
using DRARITEC.Hint;
using DRARITEC.Manipulation.Controllers;
using DRARITEC.Manipulation.Surface;
using DRARITEC.Spawn;
using DRARITEC.State;
using DRARITEC.UI;
using DRARITEC.Unity.Platform;
using QuabeVia.Controller.Camera;
using QuabeVia.UserInput;
using QuaroLor;
using UnityDI.SceneObjectBinding;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// What the game's scene file would hold, built in code: every root is made inactive, its
    /// components get their serialized values, then Start activates the bootstrap first and the
    /// other roots after it, as Unity loads a scene. Tests build their scenes through it too.
    /// </summary>
    public class ExampleScene
    {
        /// <summary>
        /// Every object made by Root, in creation order: Bootstrap, Prefabs, Main Camera,
        /// EventSystem, UI, STATIC, PROPS, CHARACTERS, Services. Start activates them in this
        /// order.
        /// </summary>
        public readonly List<GameObject> Roots = new List<GameObject>();
        public GameObject Prefabs, Static, Props, Characters, Services, Ui;
        public GameBootstrap Bootstrap;
        public Camera Camera;
        public UIController UIController;
        public ObjectIndexer ObjectIndexer;
        public PlayerPrefsStateSerializer StateSerializer;
        public MovableObjectSpawner Spawner;
        public HintManager HintManager;
        public BannerController BannerController;
        public TouchController TouchController;
        /// <summary>
        /// Filled by AddGuid and handed to SceneConfig in Start, so GUIDs belong in it before Start
        /// runs.
        /// </summary>
        private readonly List<SceneConfig.GameObject2Guid> _guids = new List<SceneConfig.GameObject2Guid>();

        /// <summary>
        /// The scene's objects, not yet awake: the caller may add to them before Start.
        /// </summary>
        public static ExampleScene Create(string sceneName)
        {
            Engine.Reset();
            SceneManager.LoadScene(sceneName);
            var scene = new ExampleScene();
            scene.Build();
            return scene;
        }

        /// <summary>
        /// Every root is inactive while this runs, so no Awake fires before the fields set through
        /// Set are in place.
        /// </summary>
        private void Build()
        {
            // Made first, so its Start runs before the other scripts' (Unity's script execution order).
            Bootstrap = Root("Bootstrap").AddComponent<GameBootstrap>();
            Prefabs = Root("Prefabs");
            Camera = Root("Main Camera").AddComponent<Camera>();
            // The MainCamera tag is what lets Camera.main, used by sounds, hints and EventSpace,
            // find this camera.
            Camera.gameObject.tag = "MainCamera";
            // Placed at z 10 and yawed 180 degrees to face back toward the origin, pitched 30
            // degrees down onto the placed objects.
            Camera.transform.position = new Vector3(0f, 5f, 10f);
            Camera.transform.rotation = Quaternion.Euler(30f, 180f, 0f);
            Camera.gameObject.AddComponent<BaseScrollController>();

            var eventSystem = Root("EventSystem").AddComponent<EventSystem>();
            var inputModule = eventSystem.gameObject.AddComponent<StandaloneInputModuleCustom>();

            Ui = Root("UI");
            Ui.AddComponent<RectTransform>();
            UIController = Ui.AddComponent<UIController>();
            // Each window prefab lives under Prefabs, with one Text child per named field.
            Set(UIController, "_windowPrefabs", new List<Window>
            {
                WindowPrefab<ParentControlWindow>("ParentControlWindow", "_question"),
                WindowPrefab<DialogWindow>("DialogWindow", "_title", "_message")
            });
            BannerController = Ui.AddComponent<BannerController>();
            // The same HintsPopups is handed to HintManager below.
            var popups = Child(Ui, "HintsPopups").AddComponent<HintsPopups>();

            Static = Root("STATIC");
            var floor = Child(Static, "Floor");
            floor.tag = "Floor";
            var floorBox = floor.AddComponent<BoxCollider>();
            // A 1-high box centred at y -0.5 has its top face at y 0. At 40 by 40 it spans x and z
            // from -20 to 20, so the movables at y 0 rest on it.
            floorBox.center = new Vector3(0f, -0.5f, 0f);
            floorBox.size = new Vector3(40f, 1f, 40f);
            floor.AddComponent<SurfaceId>();
            Props = Root("PROPS");
            Characters = Root("CHARACTERS");

            Services = Root("Services");
            Services.AddComponent<PlatformInitializer>();
            Services.AddComponent<SceneConfig>();
            ObjectIndexer = Services.AddComponent<ObjectIndexer>();
            // Names here match spawner prefab names below, each paired with the scene it belongs
            // to.
            Set(ObjectIndexer, "_charsInfo", new[] { Info("CHA_Bear", "LOC_Room"), Info("CHA_Bunny", "LOC_Garden") });
            Set(ObjectIndexer, "_clothInfo", new[] { Info("CLO_Hat", "LOC_Room"), Info("CLO_Scarf", "LOC_Garden") });
            Set(ObjectIndexer, "_charsARInfo", new[] { Info("CHA_AR_Bear", "LOC_ARKIT") });
            StateSerializer = Services.AddComponent<PlayerPrefsStateSerializer>();
            Spawner = Services.AddComponent<MovableObjectSpawner>();
            Set(Spawner, "_prefabs", new List<MovableObject>
            {
                Prefab<CharacterMovableObject>("CHA_Bear"), Prefab<CharacterMovableObject>("CHA_Bunny"),
                Prefab<CharacterMovableObject>("CHA_AR_Bear"), Prefab<ClothMovableObject>("CLO_Hat"),
                Prefab<ClothMovableObject>("CLO_Scarf"), Prefab<MovableObject>("PROP_Ball"),
                Prefab<MovableObject>("PROP_Stone"), Prefab<MovableObject>("PROP_Bulb"),
                Prefab<MovableObject>("PROP_Key")
            });
            HintManager = Services.AddComponent<HintManager>();
            var hint = Child(Prefabs, "Hint").AddComponent<Hint>();
            Set(hint, "_spriteHint", Child(hint.gameObject, "Sprite").AddComponent<Image>());
            Set(hint, "_actionHint", Child(hint.gameObject, "Action").AddComponent<Animator>());
            // Deactivated on itself, not only through the inactive Prefabs root, so copies keep
            // activeSelf false and IsVisible stays false until Show.
            hint.gameObject.SetActive(false);
            Set(HintManager, "_hintPrefab", hint);
            Set(HintManager, "_hintsPopups", popups);
            Set(HintManager, "_cyclePayHint", 3);
            TouchController = Services.AddComponent<TouchController>();
            Services.AddComponent<InputController>();
            // The input module made with the EventSystem is the one handed to TouchController.
            Set(TouchController, "_eventSystem", eventSystem);
            Set(TouchController, "_standaloneInputModuleCustom", inputModule);

            var banner = Child(Prefabs, "Banner");
            banner.AddComponent<RectTransform>();
            banner.AddComponent<Window>();
            var bannerView = banner.AddComponent<BannerView>();
            Set(bannerView, "_picture", Child(banner, "Picture").AddComponent<RawImage>());
            // Bootstrap.Start instantiates this template when QuaroLorMain.Instance is null. The
            // copy is made without a parent, so unlike the template it can awake.
            var quaroLor = Child(Prefabs, "QuaroLor").AddComponent<QuaroLorMain>();
            Set(quaroLor, "_bannerPrefab", banner);
            Set(quaroLor, "_bannerRoot", Ui.transform);

            // _planeManager is left unset, so Bootstrap registers no IPlaneManager and its Update
            // returns at once.
            Set(Bootstrap, "_mainCamera", Camera);
            Set(Bootstrap, "_uiController", UIController);
            Set(Bootstrap, "_objectIndexer", ObjectIndexer);
            Set(Bootstrap, "_stateSerializer", StateSerializer);
            Set(Bootstrap, "_spawner", Spawner);
            Set(Bootstrap, "_hintManager", HintManager);
            Set(Bootstrap, "_quaroLorPrefab", quaroLor);

            // Bear at x -2, ball at x 2, hat at z 2: all on the floor's top face and in front of
            // the camera.
            AddMovable<CharacterMovableObject>(Characters, "CHA_Bear", new Vector3(-2f, 0f, 0f), "guid-bear");
            AddMovable<MovableObject>(Props, "PROP_Ball", new Vector3(2f, 0f, 0f), "guid-ball");
            AddMovable<ClothMovableObject>(Props, "CLO_Hat", new Vector3(0f, 0f, 2f), "guid-hat");
        }

        /// <summary>
        /// A designer-placed movable object with its SceneConfig GUID: a 1x1x1 box with its pivot
        /// at the bottom and a kinematic rigidbody.
        /// </summary>
        public T AddMovable<T>(GameObject root, string name, Vector3 position, string guid) where T : MovableObject
        {
            // Called before Start, the object awakes with its root and its GUID is already in the
            // list SceneConfig receives.
            var movable = Movable<T>(root, name);
            movable.transform.position = position;
            AddGuid(movable, guid);
            return movable;
        }

        public void AddGuid(SceneObject sceneObject, string guid)
        {
            // Appended without a duplicate check, so an object or GUID given twice appears twice.
            _guids.Add(new SceneConfig.GameObject2Guid { sceneObject = sceneObject, guid = guid });
        }

        /// <summary>
        /// Activates the bootstrap, then every other root, and runs the first frame (Start).
        /// </summary>
        public ExampleScene Start()
        {
            // Services is among the roots activated below, so SceneConfig gets this list while
            // still inactive.
            Set(Services.GetComponent<SceneConfig>(), "_sceneObject2Guid", _guids);
            Bootstrap.gameObject.SetActive(true);
            // Prefabs is skipped so templates never awake, and the bootstrap is skipped because it
            // is already active.
            foreach (var root in Roots.Where(r => r != Prefabs && r != Bootstrap.gameObject))
            {
                root.SetActive(true);
            }
            Engine.Step();
            // Returned so Create(...).Start() can be chained.
            return this;
        }

        /// <summary>
        /// Lands under the inactive Prefabs root, so the template itself never awakes.
        /// </summary>
        public T Prefab<T>(string name) where T : MovableObject
        {
            return Movable<T>(Prefabs, name);
        }

        public GameObject Root(string name)
        {
            var root = new GameObject(name);
            // Deactivated before any component is added, so none of this root's scripts awake
            // until Start.
            root.SetActive(false);
            Roots.Add(root);
            return root;
        }

        public static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            // With worldPositionStays false, the child keeps its zero local position and sits at
            // its parent's origin.
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        /// <summary>
        /// Sets a serialized field as Unity's loader does.
        /// </summary>
        public static void Set(object target, string field, object value)
        {
            var type = target.GetType();
            FieldInfo info = null;
            // GetField with NonPublic does not return private fields declared in base classes, so
            // each base type is tried in turn. An unknown name leaves info null, and SetValue then
            // throws.
            while (info == null && type != null)
            {
                info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                type = type.BaseType;
            }
            info.SetValue(target, value);
        }

        private static T Movable<T>(GameObject parent, string name) where T : MovableObject
        {
            var gameObject = Child(parent, name);
            // Centre y 0.5 with size 1 spans y 0 to 1, putting the pivot at the box's bottom.
            var box = gameObject.AddComponent<BoxCollider>();
            box.center = new Vector3(0f, 0.5f, 0f);
            box.size = Vector3.one;
            gameObject.AddComponent<Rigidbody>().isKinematic = true;
            // The collider and rigidbody are added before T, so they exist whenever T awakes.
            return gameObject.AddComponent<T>();
        }

        private T WindowPrefab<T>(string name, params string[] texts) where T : Window
        {
            var gameObject = Child(Prefabs, name);
            gameObject.AddComponent<RectTransform>();
            var window = gameObject.AddComponent<T>();
            foreach (var text in texts)
            {
                // The text name is used both as the child's name and as the field set, for example
                // DialogWindow gets children "_title" and "_message".
                Set(window, text, Child(gameObject, text).AddComponent<Text>());
            }
            return window;
        }

        private static ObjectInfo Info(string name, string scene)
        {
            return new ObjectInfo { Name = name, OriginalScene = scene };
        }
    }
}
