/*
 * Loads hint definitions from a JSON config, links them to scene objects, and shows hints to the
 * player over time. Start must run first: it caches the scene's movable objects and drop slots,
 * which LoadHints needs. LoadHints keeps only the hints enabled for the active scene and builds an
 * event table of object/slot pairs for gameplay hints. It also creates one popup instance per
 * random hint, hooks placement, despawn and drop-state callbacks, and starts a coroutine. That
 * coroutine shows a random hint, owned by a randomly chosen hero, whenever enough hint-free time
 * has passed. Placement callbacks show or hide gameplay hints as objects land in their slots.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DRARITEC.Bears3.Location;
using DRARITEC.Bears3.UI;
using DRARITEC.Config;
using DRARITEC.Manipulation.Controllers;
using DRARITEC.Manipulation.Drop;
using DRARITEC.Manipulation.Generators;
using DRARITEC.State;
using DRARITEC.Unity;
using DRARITEC.Unity.Extensions;
using DRARITEC.UI;
using Newtonsoft.Json;
using UnityDI;
using UnityDI.SceneObjectBinding;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

namespace DRARITEC.Hint
{
    /// <summary>
    /// Scene singleton: Instance is set in Start. The static lists are shared by every caller
    /// through the class rather than the instance.
    /// </summary>
    public class HintManager : SceneObject
    {
        [Dependency] public SceneController SceneController { get; set; }
        [Dependency] public InApp.InAppPurchaseManager InAppManager { get; set; }
        [Dependency] public UIController UIController { private get; set; }
        [Dependency] public ObjectIndexer ObjectIndexer { private get; set; }
        [SerializeField] private HintsPopups _hintsPopups;
        [SerializeField] private Hint _hintPrefab;
        [SerializeField] private List<Sprite> _hintImages;

        /// <summary>
        /// Characters from MovableObjects whose name is a key in
        /// ObjectIndexer.PanelState.Characters, rebuilt by ReinitHeroes; random hints are only
        /// given owners from this list.
        /// </summary>
        private List<CharacterMovableObject> _heroes = new List<CharacterMovableObject>();

        /// <summary>
        /// One entry per matching object × slot pair of a gameplay hint; a hint whose guids match
        /// one object and two slots adds two entries.
        /// </summary>
        public List<GameplayHintEvent> HintOnEventTable = new List<GameplayHintEvent>();
        public readonly List<GameplayHintData> GameplayHintDatas = new List<GameplayHintData>();
        public readonly List<RandomHintData> RandomHintDatas = new List<RandomHintData>();

        public readonly List<Hint> GameplayHintInstances = new List<Hint>();
        public readonly List<Hint> RandomHintsInstances = new List<Hint>();

        /// <summary>
        /// Names of the direct children of the "STATIC" root, filled in LoadHints and again when
        /// the coroutine starts.
        /// </summary>
        public static List<string> StaticObjects = new List<string>();
        /// <summary>
        /// Names of objects created for hints with CreateObject; only ever appended to.
        /// </summary>
        public static List<string> TempObjects = new List<string>();
        public static GameObject StaticRoot { get; private set; }

        /// <summary>
        /// Filled in Start, extended by item generators, trimmed on despawn or drop-state change,
        /// and replaced by a full scene search in ReinitHints.
        /// </summary>
        public static List<MovableObject> MovableObjects;
        public static IDropDetector[] DropDetectors;
        /// <summary>
        /// Random hints shown between pay-hint draws: _indexPayHint counts down from it and
        /// RandomHint uses the pay list at 0. With 3 it goes 3→2→1→0 over three shows, the fourth
        /// draw uses the pay list, and that show takes it to -1, which resets it to 3.
        /// </summary>
        [SerializeField] private int _cyclePayHint;
        private int _indexPayHint;

        public static HintManager Instance { get; private set; }

        public static List<SlotDropDetector> Slots;
        private List<HintData> _hints;

        /// <summary>
        /// Seconds counted only while no random hint is visible. The coroutine compares it with
        /// _globalLifeCycle and resets it after a show; LastShowHint lets other code set it.
        /// </summary>
        private float _lastShowHint = 0;
        private float _globalLifeTime = 0;
        private float _globalLifeCycle = 0;

        public float LastShowHint { set { _lastShowHint = value; } }

        private Hint _lastHintInstance = null;
        public Hint LastHintInstance => _lastHintInstance;

        /// <summary>
        /// Hero given the last random hint; hero picking rejects it so consecutive hints go to
        /// different heroes when one qualifies.
        /// </summary>
        private CharacterMovableObject _lastHero;

        /// <summary>
        /// Kept so OnDestroy can stop this same enumerator.
        /// </summary>
        private IEnumerator _showRandomHintsCoroutine;

        public void Start()
        {
            Instance = this;
            // In the AR scene only Instance is set, so MovableObjects and Slots stay unfilled here
            // and LoadHints, which reads them, depends on this not returning.
            if (SceneController.CurrentScene == Bears3.Scenes.LOC_ARKIT.ToString())
                return;

            _indexPayHint = _cyclePayHint;
            MovableObjects = FindObjectsOfType<MovableObject>().ToList();
            Slots = FindObjectsOfType<SlotDropDetector>().ToList();
            foreach (var generator in FindObjectsOfType<ItemsGenerator>())
            {
                // Generated items are appended so later guid, name and placement lookups can find
                // them.
                generator.OnGeneratedCallback += (obj) => { MovableObjects.Add(obj); };
            }
        }

        public bool IsPurchasing(string id)
        {
            // The "fullversion" product counts as owning every product id.
            return InAppManager.GetProduct(id).IsPurchased || InAppManager.GetProduct("fullversion").IsPurchased;
        }

        public void LoadHints()
        {
            // Requires a GameObject named "STATIC" in the scene; only its direct children's names
            // are stored.
            StaticRoot = GameObject.Find("STATIC");
            StaticObjects = StaticRoot.transform.GetChildren().Select(child => child.name).ToList();
            var resourceReader = new ResourceReader();
            using (TextReader reader = resourceReader.OpenFile("Config/HintsConfig"))
            {
                // TypeNameHandling.All lets the JSON name the concrete hint subclasses, so "hints"
                // can come back as a List<HintData> holding gameplay and random hint types; the
                // "as" cast yields null if it is another type.
                var serializedObj = JsonUtils.GetObjectFromJson<Dictionary<string, object>>(reader.ReadToEnd(), TypeNameHandling.All, null);
                _globalLifeCycle = float.Parse(serializedObj["lifecycle"].ToString());
                _globalLifeTime = float.Parse(serializedObj["lifetime"].ToString());
                _hints = serializedObj["hints"] as List<HintData>;
            }
            var locName = SceneManager.GetActiveScene().name;
            // Only hints whose IntencityForScene maps the active scene's name to true are used; a
            // missing key drops the hint.
            foreach (var hintData in _hints.Where(h => h.IntencityForScene.ContainsKey(locName) && h.IntencityForScene[locName]))
            {
                var gameplayHintData = hintData as GameplayHintData;
                if (gameplayHintData != null)
                {
                    var hintId = gameplayHintData.Id;
                    GameplayHintDatas.Add(gameplayHintData);
                    // Every object with the hint's ObjectId is paired with every slot with its
                    // SlotId.
                    foreach (var movableObject in MovableObjects.Where(o => o.UniqueId.Guid == gameplayHintData.ObjectId))
                    {
                        foreach (var dropDetector in Slots.Where(s => s.UniqueId.Guid == gameplayHintData.SlotId))
                        {
                            HintOnEventTable.Add(new GameplayHintEvent()
                                                 {
                                                     HintId = hintId,
                                                     MovableObject = movableObject,
                                                     Slot = dropDetector
                                                 });
                        }
                    }
                }

                var randomHintData = hintData as RandomHintData;
                if (randomHintData != null)
                {
                    RandomHintDatas.Add(randomHintData);
                    // Each random hint gets its own prefab instance. Animated ones switch from the
                    // sprite child to the action child. The sprite is the one whose name equals
                    // the hint Id, or null if none does.
                    var hintInstance = Instantiate(_hintPrefab);
                    if (randomHintData.Animated)
                    {
                        hintInstance.SpriteHint.gameObject.SetActive(false);
                        hintInstance.ActionHint.gameObject.SetActive(true);
                    }
                    hintInstance.DontDestroy = true;
                    hintInstance.Data = randomHintData;
                    hintInstance.SetId(randomHintData.Id, _hintImages.Find(i => i.name == randomHintData.Id));
                    RandomHintsInstances.Add(hintInstance);
                    hintInstance.transform.SetParent(_hintsPopups.transform);
                    // SetParent keeps world scale by default, so the scale is reset to match the
                    // popup container.
                    hintInstance.transform.localScale = Vector3.one;
                }
            }
            // Satisfaction hints are linked in a second pass, after all gameplay hints are
            // collected, so their order in the config does not matter.
            foreach (var gamePlayHint in GameplayHintDatas)
            {
                gamePlayHint.SatisfactionHint = GameplayHintDatas.FirstOrDefault(h => h.Id == gamePlayHint.SatisfactionHintId);
                if (gamePlayHint.SatisfactionHint != null)
                {
                    var slotWithMovableObject = Slots.Where(s => s.UniqueId.Guid == gamePlayHint.SlotId).ToArray();
                    // A hint with a satisfaction hint starts satisfied if any slot with its SlotId
                    // already holds an object.
                    gamePlayHint.IsSatisfied = slotWithMovableObject.Any(s => s.AttachedMovableObject != null);
                }
            }
            foreach (var hintEvent in HintOnEventTable)
            {
                // Placement of any object from the table triggers MovableObjectOnOnPlacedCallback.
                hintEvent.MovableObject.OnPlacedCallback += MovableObjectOnOnPlacedCallback;
            }
            ObjectIndexer.OnObjectDespawnCallback += ObjectIndexerOnOnObjectDespawnCallback;
            // For non-character objects with an InteractionDrop, a state change removes the owning
            // movable from the list and refreshes hints.
            foreach (var obj in MovableObjects)
            {
                if (obj == null)
                    continue;
                if (obj is CharacterMovableObject)
                    continue;
                var interactionDrop = obj.InteractionDrop;
                if (interactionDrop != null)
                {
                    interactionDrop.OnStateChangedCallback += o =>
                                                              {
                                                                  var mo = o.GetComponentInParent<MovableObject>();
                                                                  if (mo != null)
                                                                  {
                                                                      MovableObjects.Remove(mo);
                                                                  }

                                                                  ReinitHints();
                                                              };
                }
            }

            // Started last, so the coroutine sees the filled lists and hint instances.
            _showRandomHintsCoroutine = ShowRandomHintsCoroutine();
            StartCoroutine(_showRandomHintsCoroutine);
        }

        private void ObjectIndexerOnOnObjectDespawnCallback(string s, bool extra)
        {
            // Despawned objects are matched by GameObject name; the bool argument is not used.
            var mo = MovableObjects.FirstOrDefault(m => m != null && m.name == s);
            if (mo == null)
                return;
            MovableObjects.Remove(mo);
            ReinitHints();
        }

        /// <summary>
        /// Undoes LoadHints: unsubscribes from the indexer, stops the coroutine and destroys both
        /// sets of hint instances. The null checks cover instances Unity has already destroyed.
        /// </summary>
        public void OnDestroy()
        {
            ObjectIndexer.OnObjectDespawnCallback -= ObjectIndexerOnOnObjectDespawnCallback;
            if (_showRandomHintsCoroutine != null)
            {
                StopCoroutine(_showRandomHintsCoroutine);
            }
            foreach (var hint in RandomHintsInstances)
            {
                if (hint != null)
                {
                    Destroy(hint.gameObject);
                }
            }
            RandomHintsInstances.Clear();

            foreach (var hint in GameplayHintInstances)
            {
                if (hint != null)
                {
                    Destroy(hint.gameObject);
                }
            }
            GameplayHintInstances.Clear();
        }

        /// <summary>
        /// Rescans the scene for movable objects, rebuilds the hero list, then refreshes each
        /// random hint's data so its requirement checks follow the current scene.
        /// </summary>
        private void ReinitHints()
        {
            MovableObjects = FindObjectsOfType<MovableObject>().ToList();
            ReinitHeroes();

            foreach (var hintInstance in RandomHintsInstances)
            {
                hintInstance.Data.UpdateData();
            }
        }

        private void ReinitHeroes()
        {
            _heroes.Clear();

            foreach (var h in MovableObjects.OfType<CharacterMovableObject>())
            {
                // Unity's bool conversion skips heroes that have been destroyed.
                if (h)
                {
                    if (!ObjectIndexer.PanelState.Characters.ContainsKey(h.name))
                        continue;
                    _heroes.Add(h);
                }
            }
        }

        /// <summary>
        /// Ends at once when no random hints exist, otherwise polls every second until at least one
        /// hero is present, then loops once per frame.
        /// </summary>
        private IEnumerator ShowRandomHintsCoroutine()
        {
            if (RandomHintsInstances.Count == 0)
                yield break;
            StaticObjects = StaticRoot.transform.GetChildren().Select(child => child.name).ToList();
            ReinitHints();
            while (_heroes.Count == 0)
            {
                yield return new WaitForSeconds(1);
                ReinitHints();
            }

            while (true)
            {
                yield return new WaitForEndOfFrame(); // at the top, so the continue paths below also end the frame
                // While a hint is visible the timer stops, so with a 10 s lifecycle and a hint on
                // screen for 4 s, the next one comes after 10 s of hidden time, not 6.
                if (!RandomHintsInstances.Any(h => h.IsVisible))
                {
                    _lastShowHint += Time.deltaTime;
                }
                if (_lastShowHint >= _globalLifeCycle)
                {
                    Hint randomHintInstanse = null;
                    // DebugHint forces a hint once: the last shown one is hidden and the forced
                    // one goes through IsHint, which may swap it for another valid hint or null.
                    if (DebugHint)
                    {
                        if (_lastHintInstance)
                        {
                            _lastHintInstance.Hide();
                        }
                        randomHintInstanse = IsHint(DebugHint);
                        DebugHint = null;
                    }
                    else
                    {
                        // Draws again until the pick differs from the last shown hint, unless the
                        // pick's list (pay or not) holds no other hint.
                        do
                        {
                            randomHintInstanse = RandomHint();
                        } while (randomHintInstanse && _lastHintInstance == randomHintInstanse && RandomHintsInstances.Count(h => h.Data.PayHint == randomHintInstanse.Data.PayHint) > 1);
                    }

                    // No valid hint was drawn: another pick is tried on the next pass.
                    if (!randomHintInstanse)
                        continue;

                    // An owner that is no longer among the current heroes is dropped.
                    if (randomHintInstanse.Data.Owner != null && !_heroes.Contains(randomHintInstanse.Data.Owner))
                    {
                        randomHintInstanse.Data.Owner = null;
                    }
                    if (randomHintInstanse.IsVisible)
                        continue;

                    // Finds the HintObjectManager whose GameObject name equals NameObject, has it
                    // create an object for Lifetime, records its name, and refreshes all random
                    // hint data so required-object checks see the new object.
                    if (randomHintInstanse.Data.CreateObject)
                    {
                        var objectManagers = FindObjectsOfType<HintObjectManager>().ToList();
                        var objectManager = objectManagers.Find(m => m.name == randomHintInstanse.Data.NameObject);
                        objectManager.CreateObject(randomHintInstanse.Data.Lifetime);
                        TempObjects.Add(objectManager.NameObject);
                        foreach (var hintInstance in RandomHintsInstances)
                        {
                            hintInstance.Data.UpdateData();
                        }
                    }

                    var randomHint = randomHintInstanse.Data as RandomHintData;
                    if (randomHint == null)
                        continue;

                    // Both a required object and a required instrument must exist, or this pass is
                    // skipped.
                    if (!randomHint.AtLeastOneRequiredObjectExists || !randomHint.AtLeastOneRequiredInstrumentExists)
                        continue;

                    // Copy without destroyed heroes, so removals below leave _heroes untouched.
                    var heroes = new List<CharacterMovableObject>(_heroes.FindAll(h => h));

                    // If any PermanentOwner value is true, heroes whose name maps to false are
                    // removed; names mapped to true or absent stay. With {A:true, B:false} and
                    // heroes A, B, C, A and C remain.
                    if (randomHintInstanse.Data.PermanentOwner.Values.Any(v => v))
                    {
                        foreach (var key in randomHintInstanse.Data.PermanentOwner.Keys)
                        {
                            if (!randomHintInstanse.Data.PermanentOwner[key])
                            {
                                heroes.Remove(heroes.Find(h => h.name == key));
                            }
                        }
                    }

                    if (heroes.Count == 0)
                        continue;

                    // The check comes before the increment, so at most 51 draws look for a hero
                    // other than _lastHero that is enabled and available through InAppManager;
                    // with only _lastHero left, every draw fails.
                    CharacterMovableObject h1 = null;
                    var pickRandom = false;
                    var while_count = 0;
                    while (!pickRandom)
                    {
                        if (while_count > 50)
                            break;
                        while_count++;
                        // Random.Range with int bounds excludes the upper bound, so this indexes
                        // 0..Count-1; the list is not empty here.
                        h1 = heroes[Random.Range(0, heroes.Count)];
                        if (h1)
                        {
                            pickRandom = h1 != _lastHero && !h1.IsDisable && InAppManager.IsPurchasableObjectAvailable(h1.name);
                        }
                    }
                    // Passing the cap leaves pickRandom false, so this branch runs only when a
                    // hero was accepted.
                    if (pickRandom)
                    {
                        // Owner and _lastHero are set even when the data is already satisfied.
                        // Only an unsatisfied hint is shown, resets the timer and advances the
                        // pay-hint countdown.
                        randomHintInstanse.Owner = _lastHero = h1;
                        if (!randomHintInstanse.Data.IsSatisfied)
                        {
                            randomHintInstanse.Show();
                            _hintsPopups.ShowPupop(randomHintInstanse);
                            ReinitHints();
                            _lastHintInstance = randomHintInstanse;
                            _lastShowHint = 0;
                            _indexPayHint--;
                            if (_indexPayHint < 0)
                            {
                                _indexPayHint = _cyclePayHint;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws from the pay hints when the countdown is at 0 and some exist, otherwise from the
        /// non-pay hints, then checks the pick through IsHint.
        /// </summary>
        private Hint RandomHint()
        {
            List<Hint> hints = new List<Hint>();
            if (_indexPayHint == 0)
            {
                hints = RandomHintsInstances.FindAll(h => h.Data.PayHint);
            }

            if (hints.Count == 0)
            {
                hints = RandomHintsInstances.FindAll(h => !h.Data.PayHint);
            }

            var randomHinstInstance = hints[Random.Range(0, hints.Count)];
            return IsHint(randomHinstInstance);
        }

        /// <summary>
        /// Checks that the target of a hint is present in the scene and in the current event space;
        /// if not, it retries with a random hint from all instances, PayHint included, and gives
        /// null after 50 retries without a valid hint.
        /// </summary>
        private Hint IsHint(Hint hint, int retries = 0)
        {
            var randomHint = hint.Data as RandomHintData;
            // A tap hint is valid when its TapObject passes IsObjectEvent.
            if (randomHint is UseTapHintData)
            {
                var useTapHint = randomHint as UseTapHintData;
                if (IsObjectEvent(useTapHint.TapObject))
                {
                    return hint;
                }
                else
                {
                    var retryHint = RandomHintsInstances[Random.Range(0, RandomHintsInstances.Count)];
                    return retries < 50 ? IsHint(retryHint, retries + 1) : null;
                }
            }
            // Consume hints are accepted without checks.
            if (randomHint is ConsumeHintData)
            {
                var consumeHint = randomHint as ConsumeHintData;
                return hint;
            }
            // Object and slot names are comma-separated lists. Each list that is given needs at
            // least one name that is in the current event space or already hint-complete. With
            // ObjectName "a,b" and no slot pattern only the objects are checked; with neither
            // given, no branch holds and a retry follows.
            if (randomHint is PlaceObjectToSlotHintData)
            {
                var placeObjectHint = randomHint as PlaceObjectToSlotHintData;
                string[] placeObjects = null;
                if (!string.IsNullOrEmpty(placeObjectHint.ObjectName))
                {
                    placeObjects = placeObjectHint.ObjectName.Split(',');
                }
                string[] slotsNames = null;
                if (!string.IsNullOrEmpty(placeObjectHint.SlotNamePattern))
                {
                    slotsNames = placeObjectHint.SlotNamePattern.Split(',');
                }
                
                if ((placeObjects != null && slotsNames == null && placeObjects.Any(o=>IsObjectEvent(o)||(IsHintComplete(o))))||
                    (slotsNames != null && placeObjects == null && slotsNames.Any(s=>IsObjectEvent(s)|| IsHintComplete(s)))||
                    (placeObjects != null && slotsNames != null && placeObjects.Any(o=>IsObjectEvent(o)||(IsHintComplete(o)))&&slotsNames.Any(s=>IsObjectEvent(s)|| IsHintComplete(s))))
                {
                    return hint;
                }
                else
                {
                    var retryHint = RandomHintsInstances[Random.Range(0, RandomHintsInstances.Count)];
                    return retries < 50 ? IsHint(retryHint, retries + 1) : null;
                }
            }
            if (randomHint is UseRequiredInstrumentHintData)
            {
                var instrumentHint = randomHint as UseRequiredInstrumentHintData;
                var objs = new List<string>();
                // Entries with a slash keep the text after the first one, so "bag/knife" becomes
                // "knife"; every name must pass IsObjectEvent.
                instrumentHint.RequiredObjects.ForEach(o =>
                                                       {
                                                           if (o.Contains("/"))
                                                           {
                                                               objs.Add(o.Substring(o.IndexOf("/") + 1));
                                                           }
                                                           else
                                                           {
                                                               objs.Add(o);
                                                           }
                                                       });
                if (objs.All(o => IsObjectEvent(o)))
                {
                    return hint;
                }
                else
                {
                    var retryHint = RandomHintsInstances[Random.Range(0, RandomHintsInstances.Count)];
                    return retries < 50 ? IsHint(retryHint, retries + 1) : null;
                }
            }
            // Hint types not listed above are accepted as drawn.
            return hint;
        }

        /// <summary>
        /// GameObject.Find only sees active objects. An object inside an EventSpaceObject counts
        /// only if that object is its EventSpace's current space and it is not hint-complete; any
        /// other found object counts just for existing.
        /// </summary>
        private bool IsObjectEvent(string nameObj)
        {
            var go = GameObject.Find(nameObj);
            if (go)
            {
                var eventSpaceObject = go.GetComponentInParent<EventSpaceObject>();
                if (eventSpaceObject)
                {
                    var currentSpace = go.GetComponentInParent<EventSpace>();
                    return eventSpaceObject.name.Equals(currentSpace.CurrentSpaceObject.name) && !IsHintComplete(go);
                }
            }
            return go;
        }

        /// <summary>
        /// Looks for an IHintComplete on the object or its parents first, then on its children;
        /// none found means not complete.
        /// </summary>
        private bool IsHintComplete(GameObject go)
        {
            if (!go)
            {
                return false;
            }
            var hintComplete = go.GetComponentInParent<IHintComplete>();
            if (hintComplete != null)
            {
                return hintComplete.IsHintComplete();
            }
            hintComplete = go.GetComponentInChildren<IHintComplete>();
            return hintComplete != null && hintComplete.IsHintComplete();
        }

        private bool IsHintComplete(string nameGo)
        {
            var go = GameObject.Find(nameGo);
            return IsHintComplete(go);
        }

        private void MovableObjectOnOnPlacedCallback(MovableObject movable)
        {
            // Refreshes hints first, then looks for a table entry whose object is both the placed
            // one and the one attached to the entry's slot.
            ReinitHints();
            var hintOnEvent = HintOnEventTable.SingleOrDefault(o => o.MovableObject != null && o.MovableObject == movable && o.Slot.AttachedMovableObject != null && o.Slot.AttachedMovableObject == movable);
            if (hintOnEvent == null)
            {
                // No entry matched, so the object was placed outside its hint slot: its gameplay
                // hint becomes unsatisfied. Instances of it and its satisfaction hint are hidden
                // only when that satisfaction hint exists and is unsatisfied.
                if (string.IsNullOrEmpty(movable.UniqueId.Guid))
                    return;
                var hintData = GameplayHintDatas.Find(h => h.ObjectId == movable.UniqueId.Guid);
                hintData.IsSatisfied = false;
                if (hintData.SatisfactionHint == null || hintData.SatisfactionHint.IsSatisfied)
                    return;
                System.Func<Hint, bool> pred = (Hint hint) => hint.Data == hintData || hint.Data == hintData.SatisfactionHint;
                foreach (var hintInstance in GameplayHintInstances.Where(pred))
                {
                    hintInstance.Hide();
                }
            }
            else
            {
                var movableObject = hintOnEvent.MovableObject;
                // Gameplay hint instances are created lazily on the first matching placement and
                // reused afterwards by id.
                var hint = GameplayHintInstances.SingleOrDefault(h => h.GetId() == hintOnEvent.HintId);
                if (hint == null)
                {
                    hint = Instantiate(_hintPrefab);
                    GameplayHintInstances.Add(hint);
                    hint.SetId(hintOnEvent.HintId, _hintImages.Find(i => i.name == hintOnEvent.HintId));
                    hint.transform.SetParent(_hintsPopups.transform);
                    hint.transform.localScale = Vector3.one;
                    hint.DontDestroy = true;
                }

                // Data comes from the full config list by id, so it is the same object held in
                // GameplayHintDatas.
                hint.Data = _hints.SingleOrDefault(h => h.Id == hintOnEvent.HintId);
                // The owner is the placed object if it is a character, else the nearest character
                // above the placed object.
                var characterMovable = movableObject as CharacterMovableObject ?? movable.GetComponentInParent<CharacterMovableObject>();

                var gameplayHintData = hint.Data as GameplayHintData;
                if (gameplayHintData == null)
                    return;
                // Once marked satisfied: if the satisfaction hint is also satisfied, its visible
                // instance gets OnSatisfied; if not, this hint is shown for the character; with no
                // satisfaction hint this hint is hidden.
                gameplayHintData.IsSatisfied = true;
                if (gameplayHintData.SatisfactionHint != null)
                {
                    if (gameplayHintData.SatisfactionHint.IsSatisfied)
                    {
                        var satisfactionHint = GameplayHintInstances.FirstOrDefault(h => h.Data.Id == gameplayHintData.SatisfactionHintId);
                        if (satisfactionHint != null && satisfactionHint.IsVisible)
                        {
                            satisfactionHint.Data.OnSatisfied();
                        }
                    }
                    else
                    {
                        hint.Owner = characterMovable;
                        hint.Show();
                    }
                }
                else
                {
                    hint.Hide();
                }

                // A visible random hint owned by the same character is hidden.
                var randomHint = RandomHintsInstances.FirstOrDefault(h => h.IsVisible && h.Owner == characterMovable);
                if (randomHint != null)
                    randomHint.Hide();
            }

        }

#region DEBUG
        /// <summary>
        /// Hidden in the inspector but public; the coroutine uses it once on its next show and
        /// clears it.
        /// </summary>
        [HideInInspector]
        public Hint DebugHint;

#endregion
    }
}
