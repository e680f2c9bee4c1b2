using System.Collections.Generic;
using System.Linq;
using DRARITEC.Hint;
using DRARITEC.Manipulation.Controllers;
using DRARITEC.Manipulation.Drop;
using Example;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Hints from Config/HintsConfig in the room scene, with the bear's head and hand slots.
    /// </summary>
    public class HintTests
    {
        [Fact]
        public void GameplayHint_ShowsOnItsPlacement_AndHidesWhenTheOtherIsDone()
        {
            var scene = RoomScene(out var bear, out var head, out var hand, out var hints, out _);
            Assert.Equal(new[] {"GH_HatOnHead", "GH_BallInHand"}, hints.GameplayHintDatas.Select(h => h.Id));
            Assert.DoesNotContain(hints.RandomHintDatas, h => h.Id == "HINT_TapStone"); // LOC_Garden's

            Drop(scene, "CLO_Hat", head); // the ball's hint, its satisfaction, is still unmet
            var hatHint = Assert.Single(hints.GameplayHintInstances);
            Assert.Equal("GH_HatOnHead", hatHint.GetId());
            Assert.True(hatHint.IsVisible);
            Assert.Same(bear, hatHint.Owner);

            Drop(scene, "PROP_Ball", hand); // its satisfaction, the hat's hint, is met: nothing new shows
            Assert.False(hatHint.IsVisible);
            Assert.False(hints.GameplayHintInstances.Single(h => h.GetId() == "GH_BallInHand").IsVisible);
        }

        [Fact]
        public void AnObjectInItsSlotAtTheStart_SatisfiesItsHint_SoTheOtherDoesNotShow()
        {
            var scene = RoomScene(out _, out var head, out _, out var hints, out _, s =>
                s.Props.transform.Find("PROP_Ball").SetParent(s.Characters.transform.Find("CHA_Bear/RightHand"), false));

            Drop(scene, "CLO_Hat", head);

            Assert.True(hints.GameplayHintDatas.Single(h => h.Id == "GH_BallInHand").IsSatisfied);
            Assert.False(Assert.Single(hints.GameplayHintInstances).IsVisible);
        }

        [Fact]
        public void RandomHints_ComeOnTheCycle_ToTheOtherHeroEachTime_WithAPayHintInTurn()
        {
            RoomScene(out var bear, out _, out _, out var hints, out var bunny, s =>
            {
                ExampleScene.Set(s.HintManager, "_cyclePayHint", 1);
                StandInStore.Owned["com.fenbemex.bears3.team"] = "test's receipt"; // the bunny's pack, bought before
                PlayerPrefs.SetInt("IAP_com.fenbemex.bears3.team", 1);
            });
            var shown = new List<(Hint hint, CharacterMovableObject owner)>();
            for (var i = 0; i < 200 && shown.Count < 3; i++)
            {
                TestScene.Step(1);
                var last = hints.LastHintInstance;
                if (last != null && (shown.Count == 0 || shown.Last().hint != last))
                {
                    shown.Add((last, last.Owner));
                }
            }

            Assert.Equal(new[] {false, true, false}, shown.Select(s => s.hint.Data.PayHint));
            Assert.Equal(new HashSet<CharacterMovableObject> {bear, bunny}, shown.Take(2).Select(s => s.owner).ToHashSet());
            Assert.Same(shown[0].owner, shown[2].owner);
        }

        /// <summary>
        /// LOC_Garden has one random hint: each cycle draws it again, for the other hero.
        /// </summary>
        [Fact]
        public void ASingleRandomHint_IsDrawnAgainOnTheNextCycle()
        {
            var scene = TestScene.Create("LOC_Garden");
            PlayerPrefs.SetString("State_Panel", "{\"Format\":27,\"GroupStates\":[],\"Characters\":{\"CHA_Bear\":\"LOC_Garden\",\"CHA_Bunny\":\"LOC_Garden\"}}");
            StandInStore.Owned["com.fenbemex.bears3.team"] = "test's receipt";
            PlayerPrefs.SetInt("IAP_com.fenbemex.bears3.team", 1);
            scene.AddMovable<MovableObject>(scene.Props, "PROP_Stone", new Vector3(-2f, 0f, 2f), "guid-stone");
            scene.Start();
            var hints = scene.HintManager;
            var owners = new List<CharacterMovableObject>();
            // Frames stepped on their own thread: a draw that never ends must not stop the test run.
            var stepping = System.Threading.Tasks.Task.Run(() =>
            {
                for (var i = 0; i < 300 && owners.Count < 2; i++)
                {
                    TestScene.Step(1);
                    var hint = hints.LastHintInstance;
                    if (hint != null && hint.IsVisible && (owners.Count == 0 || owners[0] != hint.Owner))
                    {
                        owners.Add(hint.Owner);
                    }
                }
            });

            Assert.True(stepping.Wait(System.TimeSpan.FromSeconds(20)));
            Assert.Equal("HINT_TapStone", Assert.Single(hints.RandomHintsInstances).GetId());
            Assert.Equal(2, owners.Count);
        }

        /// <summary>
        /// LOC_Garden's one random hint taps the stone: with no stone no pick is valid, with a stone
        /// that is no movable or static object the hint's data still finds it missing; the game goes on.
        /// </summary>
        [Fact]
        public void WithNoValidRandomHint_TheFramesGoOn_AndNothingShows()
        {
            var scene = TestScene.Create("LOC_Garden");
            PlayerPrefs.SetString("State_Panel", "{\"Format\":27,\"GroupStates\":[],\"Characters\":{\"CHA_Bear\":\"LOC_Garden\"}}");
            scene.Start();
            var stepping = System.Threading.Tasks.Task.Run(() =>
            {
                TestScene.Step(50);
                new GameObject("PROP_Stone");
                TestScene.Step(50);
            });

            Assert.True(stepping.Wait(System.TimeSpan.FromSeconds(20)));
            Assert.Null(scene.HintManager.LastHintInstance);
        }

        [Fact]
        public void WhenTheOwnerRulesLeaveNoHero_NoHintShows_UntilTheRulesAllowOne()
        {
            RoomScene(out var bear, out _, out _, out var hints, out _);
            foreach (var hint in hints.RandomHintsInstances)
            {
                hint.Data.PermanentOwner["CHA_Bear"] = false;
                hint.Data.PermanentOwner["CHA_Bunny"] = false;
                hint.Data.PermanentOwner["CHA_Nobody"] = true;
            }
            TestScene.Step(50);
            Assert.Null(hints.LastHintInstance);

            hints.RandomHintsInstances.ForEach(h => h.Data.PermanentOwner.Clear());
            StepUntil(() => hints.LastHintInstance != null);
            Assert.Same(bear, hints.LastHintInstance.Owner);
        }

        [Fact]
        public void WithOnlyTheLastHeroLeft_TheDrawGivesUp_AndAnOwnerNoLongerAHeroIsCleared()
        {
            RoomScene(out var bear, out _, out _, out var hints, out var bunny); // the bunny is unpaid: never drawn
            bunny.gameObject.SetActive(false); // leaves the heroes at the next reinit, after the first show
            StepUntil(() => hints.LastHintInstance != null);
            var first = hints.LastHintInstance;
            Assert.Same(bear, first.Owner);

            var other = hints.RandomHintsInstances.First(h => h != first && !h.Data.PayHint);
            other.Owner = bunny; // shown to the bunny before
            hints.DebugHint = other; // the inspector's pick for the next draw
            StepUntil(() => hints.DebugHint == null);

            Assert.Null(other.Owner);
            Assert.False(other.IsVisible);
            Assert.Same(first, hints.LastHintInstance);
        }

        [Fact]
        public void AVisiblePick_EndsItsFrame_AndTheNextFrameDrawsAgain()
        {
            var scene = RoomScene(out _, out _, out var hand, out var hints, out _);
            Drop(scene, "PROP_Ball", hand);
            hints.DebugHint = hints.GameplayHintInstances.Single(); // the inspector's pick, on screen: skipped

            StepUntil(() => hints.DebugHint == null);
            Assert.Null(hints.LastHintInstance);
            TestScene.Step(1);
            Assert.NotNull(hints.LastHintInstance);
        }

        /// <summary>
        /// The room with the bear's slots "Head" and "RightHand" and a bunny, started and with its
        /// hints loaded.
        /// </summary>
        private static ExampleScene RoomScene(out CharacterMovableObject bear, out SlotDropDetector head, out SlotDropDetector hand,
            out HintManager hints, out CharacterMovableObject bunny, System.Action<ExampleScene> add = null)
        {
            var scene = TestScene.Create();
            bear = scene.Characters.transform.Find("CHA_Bear").GetComponent<CharacterMovableObject>();
            head = Slot(scene, bear, "Head", new Vector3(0f, 1.3f, 0f), "guid-bear-head");
            hand = Slot(scene, bear, "RightHand", new Vector3(0.6f, 0.6f, 0f), "guid-bear-hand");
            // The characters the panel knows (the heroes), as an earlier session saved them.
            PlayerPrefs.SetString("State_Panel", "{\"Format\":27,\"GroupStates\":[],\"Characters\":{\"CHA_Bear\":\"LOC_Room\",\"CHA_Bunny\":\"LOC_Room\"}}");
            bunny = scene.AddMovable<CharacterMovableObject>(scene.Characters, "CHA_Bunny", new Vector3(4f, 0f, 0f), "guid-bunny");
            add?.Invoke(scene);
            scene.Start();
            TestScene.Step(1);
            hints = scene.HintManager;
            return scene;
        }

        private static SlotDropDetector Slot(ExampleScene scene, MovableObject owner, string name, Vector3 at, string guid)
        {
            var go = ExampleScene.Child(owner.gameObject, name);
            go.transform.localPosition = at;
            go.AddComponent<BoxCollider>().size = Vector3.one * 0.4f;
            var slot = go.AddComponent<SlotDropDetector>();
            scene.AddGuid(slot, guid);
            return slot;
        }

        /// <summary>
        /// A finger takes the item and lets it go over the target.
        /// </summary>
        private static void Drop(ExampleScene scene, string item, Component target)
        {
            var pointer = new PointerEventData(EventSystem.current) {position = scene.Camera.WorldToScreenPoint(target.transform.position)};
            var movable = scene.Props.transform.Find(item).GetComponent<MovableObject>();
            movable.OnPointerDownStart(pointer);
            movable.OnPointerUp(pointer);
        }

        private static void StepUntil(System.Func<bool> done)
        {
            for (var i = 0; i < 300 && !done(); i++)
            {
                TestScene.Step(1);
            }
            Assert.True(done());
        }
    }
}
