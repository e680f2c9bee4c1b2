/*
 * Checks the item rules read from the items config, the indexing that the scene's start performs,
 * and the extra-copy limits that the spawner and the indexer enforce together. Each test adds what
 * it needs to its own scene, calls Start so that the scene is indexed, and then spawns, despawns
 * or queries. Lookups go both through the static ObjectIndexer methods and through the scene's
 * ObjectIndexer instance, and they agree after Start. Where the code reports problems only by
 * printing, Log captures Console output so that the test can assert on the text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DRARITEC.Audio;
using DRARITEC.Config;
using DRARITEC.Manipulation.Controllers;
using DRARITEC.Manipulation.Drop;
using DRARITEC.Manipulation.Switch;
using DRARITEC.Spawn;
using DRARITEC.State;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Item rules from Config/MainConfig, scene indexing and item limits.
    /// </summary>
    public class ItemsIndexingTests
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so every test gets its own scene
        /// from this initializer and no objects or counts carry over between tests.
        /// </summary>
        private readonly ExampleScene _scene = TestScene.Create();

        /// <summary>
        /// Swaps Console output for a StringWriter, runs the action and returns everything it
        /// printed. The finally block puts the previous writer back even when the action throws,
        /// and in that case the exception propagates and no text is returned.
        /// </summary>
        private static string Log(Action action)
        {
            var previous = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(previous);
            }
            return log.ToString();
        }

        /// <summary>
        /// Spawns at the origin with no rotation and SpawnReason.Generator. When extra is true the
        /// copy counts against the item's limit, and the tests below see Spawn return null once
        /// that limit is full.
        /// </summary>
        private MovableObject Spawn(string name, bool extra = true)
        {
            return _scene.Spawner.Spawn(name, Vector3.zero, Quaternion.identity, extra, SpawnReason.Generator);
        }

        // Item rules through the game: MovableObject asks IItemsConfig (the bootstrap's ItemsConfig).
        [Fact]
        public void PlacementFollowsTheItemRulesOfTheConfig()
        {
            // The stone is added before Start so that the start indexes it along with the scene's
            // own ball.
            var stone = _scene.AddMovable<MovableObject>(_scene.Props, "PROP_Stone", Vector3.zero, "guid-stone");
            _scene.Start();
            var ball = ObjectIndexer.GetObjectByName("PROP_Ball");
            const int water = 4;

            // The second argument is the layer. The stone is refused by the CantBePlaced tag and,
            // separately, by the water layer, and it is accepted only when neither matches. The
            // ball is accepted even with both, so the refusals come from each item's own entry and
            // not from a rule shared by all items.
            Assert.False(stone.CanBePlacedAt("CantBePlaced", 0));
            Assert.False(stone.CanBePlacedAt("Floor", water));
            Assert.True(stone.CanBePlacedAt("Floor", 0));
            Assert.True(ball.CanBePlacedAt("CantBePlaced", water));
        }

        [Fact]
        public void LookUpTakesTheFirstKeyContainingTheIdAndAnUnknownIdGetsAnEmptyInfo()
        {
            // Built directly, without a scene, because the config loads its entries by itself.
            var config = new ItemsConfig();

            // A partial id such as "Ball" returns the very same info object as the full key, and
            // the ball's GenerateMax of 2 is the limit that the spawning tests below run into.
            Assert.Same(config.GetItemInfo("PROP_Ball"), config.GetItemInfo("Ball"));
            Assert.Equal(2, config.GetItemInfo("Ball").GenerateMax);
            // "CHA_Bear" comes before "CHA_AR_Bear", which contains "Bear" too.
            Assert.Same(config.GetItemInfo("CHA_Bear"), config.GetItemInfo("Bear"));
            Assert.NotSame(config.GetItemInfo("CHA_AR_Bear"), config.GetItemInfo("Bear"));

            ItemInfo unknown = null;
            // An unknown id prints a message and returns a new, empty info on every call rather
            // than null. A change made to one returned info is therefore not seen by the next
            // caller.
            var log = Log(() => unknown = config.GetItemInfo("PROP_Rocket"));
            Assert.Contains("Can't find info for object \"PROP_Rocket\"", log);
            Assert.Empty(unknown.CantBePlacedAt);
            Assert.Empty(unknown.Interactions);
            Assert.Equal(0, unknown.GenerateMax);
            Assert.NotSame(unknown, config.GetItemInfo("PROP_Rocket"));
        }

        [Fact]
        public void OmittedFieldsKeepTheirDefaultsAndTypesAreFlags()
        {
            var config = new ItemsConfig();
            var hat = config.GetItemInfo("CLO_Hat");
            // Fields that the config leaves out keep their defaults: empty collections, and Sink
            // as the float method.
            Assert.Equal(ItemType.Cloth, hat.Type);
            Assert.Empty(hat.StateChanges);
            Assert.Empty(hat.CraftItems);
            Assert.Empty(hat.Creations);
            Assert.Equal(FloatMethod.Sink, hat.FloatMethod);

            var create = config.GetItemInfo("PROP_Key").Interactions["PROP_Ball"];
            Assert.Equal(InteractionType.Create, create.Interaction);
            Assert.Equal(InteractionKeepStatus.KeepBoth, create.KeepStatus);
            Assert.Equal(1, create.Quantity);
            Assert.Equal(Sound.Interaction, create.Sound);
            // The empty result pairs InteractionType.None with DestroyBoth, not KeepBoth.
            Assert.Equal(InteractionType.None, InteractionResult.NoInteraction.Interaction);
            Assert.Equal(InteractionKeepStatus.DestroyBoth, InteractionResult.NoInteraction.KeepStatus);
            // State changes are keyed by the name of the item that is dropped and hold a list. The
            // first entry's To of "Lit" is the state that the bulb takes in the drag test.
            Assert.Equal("Lit", config.GetItemInfo("PROP_Bulb").StateChanges["PROP_Key"][0].To);

            var key = config.GetItemInfo("PROP_Key").Type;
            // Called by name: key.HasFlag(...) binds to System.Enum.HasFlag, not the game's helper.
            Assert.True(ItemTypeHelper.HasFlag(key, ItemType.Prop | ItemType.Instrument));
            // ItemTypeHelper.HasFlag needs every bit of the mask: the key has Prop and Instrument
            // but not Cloth, so Prop | Cloth fails. HasAnyFlag needs only one bit, so the same
            // mask passes, while Cloth alone fails.
            Assert.False(ItemTypeHelper.HasFlag(key, ItemType.Prop | ItemType.Cloth));
            Assert.True(key.HasAnyFlag(ItemType.Prop | ItemType.Cloth));
            Assert.False(key.HasAnyFlag(ItemType.Cloth));
            Assert.True(config.GetItemInfo("PROP_Ball").FloatMethod.IsFloatInWater());
            Assert.True(FloatMethod.FloatInWaterWithoutEffect.IsFloatInWater());
            Assert.False(config.GetItemInfo("PROP_Stone").FloatMethod.IsFloatInWater());
        }

        [Fact]
        public void AnItemIsASubjectOnlyByAnExactInteractionKey()
        {
            var config = new ItemsConfig();
            // Unlike GetItemInfo, this needs an exact interaction key. "Ball" is false even though
            // "PROP_Ball" is true, and the key is false although it owns interactions, because
            // only the items named as keys count.
            Assert.True(config.IsItemUsingAsSubject("PROP_Ball"));
            Assert.False(config.IsItemUsingAsSubject("Ball"));
            Assert.False(config.IsItemUsingAsSubject("PROP_Key"));
        }

        // Indexing and limits through the game: the start indexes the scene, the spawner counts extra copies.
        [Fact]
        public void TheStartIndexesTheSceneAndTheSpawnerKeepsExtrasWithinTheirLimit()
        {
            _scene.Start();
            var indexer = _scene.ObjectIndexer;
            // The ball placed in the scene is found by its guid and is not marked as extra.
            var ball = ObjectIndexer.GetMovableObjectById("guid-ball");
            Assert.Equal("PROP_Ball", ball.name);
            Assert.False(ball.UniqueId.Extra);

            var first = Spawn("PROP_Ball");
            var second = Spawn("PROP_Ball");
            Assert.True(first.UniqueId.Extra);
            Assert.NotEqual(first.UniqueId.Guid, second.UniqueId.Guid);
            // Two extras reach the ball's GenerateMax of 2, so IsNewElementAvailable turns false
            // and a third Spawn returns null. The count is also found when the name is given with
            // a path before it.
            Assert.Equal(2, indexer.CountOfExtraElement("PROP_Ball"));
            Assert.Equal(2, indexer.CountOfExtraElement("Group/PROP_Ball"));
            Assert.False(indexer.IsNewElementAvailable("PROP_Ball"));
            Assert.Null(Spawn("PROP_Ball"));

            // Despawning one extra lowers the count to 1, which leaves room for one more spawn.
            _scene.Spawner.Despawn(first);
            Assert.Equal(1, indexer.CountOfExtraElement("PROP_Ball"));
            Assert.NotNull(Spawn("PROP_Ball"));
        }

        [Fact]
        public void AGuidMissingFromSceneConfigLeavesItsObjectUnindexed()
        {
            var key = ExampleScene.Child(_scene.Props, "PROP_Key").AddComponent<MovableObject>();
            var bulb = _scene.AddMovable<MovableObject>(_scene.Props, "PROP_Bulb", Vector3.zero, "guid-bulb");
            var socket = ExampleScene.Child(bulb.gameObject, "Socket").AddComponent<SlotDropDetector>();
            var lamp = ExampleScene.Child(_scene.Static, "Lamp").AddComponent<ActiveStateSwitch>();
            var door = ExampleScene.Child(_scene.Static, "Door").AddComponent<ActiveStateSwitch>();
            _scene.AddGuid(door, "guid-door");

            // Only the bulb and the door get guids. The key, the bulb's Socket slot and the lamp
            // switch each print a line and keep an empty guid. The door can be looked up by its
            // guid, and the lamp has no entry under any guid.
            var log = Log(() => _scene.Start());

            Assert.Contains("GUID IS NOT SET FOR PROP_Key", log);
            Assert.Contains("GUID IS NOT SET FOR Socket", log);
            Assert.Contains("GUID IS NOT SET FOR Lamp", log);
            Assert.True(string.IsNullOrEmpty(key.UniqueId.Guid));
            Assert.Equal("guid-bulb", bulb.UniqueId.Guid);
            Assert.True(string.IsNullOrEmpty(socket.UniqueId.Guid));
            Assert.True(string.IsNullOrEmpty(lamp.UniqueId.Guid));
            Assert.Same(door, ObjectIndexer.GetStaticObjectById("guid-door"));
            Assert.Null(ObjectIndexer.GetStaticObjectById("guid-lamp"));
        }

        [Fact]
        public void ZeroMeansNoLimitAndCreationsShareTheirLimit()
        {
            _scene.Start();
            var indexer = _scene.ObjectIndexer;
            for (var i = 0; i < 4; i++)
            {
                Assert.NotNull(Spawn("PROP_Stone"));
            }
            // Four stone extras spawn and more are still available, because the stone's limit of
            // zero places no cap.
            Assert.True(indexer.IsNewElementAvailable("PROP_Stone"));

            // PROP_Key's creations (PROP_Ball, PROP_Bulb) share its CreationLimit of 2.
            Spawn("PROP_Ball");
            Assert.True(indexer.IsCreationSubElementAvaiable("PROP_Key"));
            Spawn("PROP_Bulb");
            // One ball and one bulb fill the key's shared limit of 2. After that the key can no
            // longer be newly made, even though its own extra count still leaves room.
            Assert.False(indexer.IsCreationSubElementAvaiable("PROP_Key"));
            Assert.True(indexer.IsExtraElementAvailable("PROP_Key"));
            Assert.False(indexer.IsNewElementAvailable("PROP_Key"));
        }

        [Fact]
        public void AtTheLimitARandomReleasableCopyMakesRoom()
        {
            var prefabs = new List<MovableObject> { _scene.Prefab<ReleasableMovableObject>("PROP_Ball"), _scene.Prefab<MovableObject>("PROP_Bulb") };
            // Set before Start, so the ball copies spawned later are ReleasableMovableObject and
            // the bulb copies are not.
            ExampleScene.Set(_scene.Spawner, "_prefabs", prefabs);
            _scene.Start();
            var indexer = _scene.ObjectIndexer;
            var copies = new[] { Spawn("PROP_Ball"), Spawn("PROP_Ball") };

            // With false, TryToRelease returns true but both copies stay active.
            Assert.True(indexer.TryToRelease("PROP_Ball", false));
            Assert.All(copies, c => Assert.True(c.gameObject.activeSelf));

            // Spawning at the limit deactivates exactly one of the two earlier copies, which keeps
            // the count at 2.
            var third = Spawn("PROP_Ball");
            Assert.NotNull(third);
            Assert.Single(copies, c => !c.gameObject.activeSelf);
            Assert.Equal(2, indexer.CountOfExtraElement("PROP_Ball"));

            // A copy held in a slot can't be released; a bulb isn't releasable at all.
            var slot = ExampleScene.Child(_scene.Static, "Hook").AddComponent<SlotDropDetector>();
            slot.TryDrop(third);
            ExampleScene.Child(_scene.Static, "Hook2").AddComponent<SlotDropDetector>()
                .TryDrop(copies.Single(c => c.gameObject.activeSelf));
            // With every active ball held in a slot, no copy can be released. The bulb gets one
            // spawn, then cannot release a copy, so the next spawn returns null.
            Assert.False(indexer.TryToRelease("PROP_Ball"));
            Assert.NotNull(Spawn("PROP_Bulb"));
            Assert.False(indexer.TryToRelease("PROP_Bulb"));
            Assert.Null(Spawn("PROP_Bulb"));
        }

        [Fact]
        public void DespawnTakesOnlyThatObject_AlsoFromTheArList_AndThrowsForAnExtraNeverCounted()
        {
            _scene.Start();
            var indexer = _scene.ObjectIndexer;
            var despawned = new List<string>();
            indexer.OnObjectDespawnCallback += (name, extra) => despawned.Add(name + " " + extra);
            var bear = ObjectIndexer.GetObjectByName("CHA_Bear");
            // Passing false adds a second bear to AllCharacters without counting it as an extra.
            var copy = Spawn("CHA_Bear", false);
            var arBear = Spawn("CHA_AR_Bear", false);
            Assert.Equal(2, indexer.AllCharacters.Count(c => c.name == "CHA_Bear"));

            _scene.Spawner.Despawn(bear);
            _scene.Spawner.Despawn(arBear);
            // Despawn removes only the object it is given: the copy survives, the AR bear leaves
            // AllARCharacters, and the callback reports each name with extra set to False.
            Assert.Same(copy, Assert.Single(indexer.AllCharacters, c => c.name == "CHA_Bear"));
            Assert.DoesNotContain(arBear, indexer.AllARCharacters);
            Assert.Equal(new[] { "CHA_Bear False", "CHA_AR_Bear False" }, despawned);

            var stray = ObjectIndexer.GetObjectByName("PROP_Ball");
            stray.UniqueId.Extra = true;
            // The ball was never counted as an extra, so despawning it as one throws
            // KeyNotFoundException. A name with no indexed object throws
            // InvalidOperationException, while the lookup by guid for the despawned bear and
            // GetInfo for an unknown character both return null.
            Assert.Throws<KeyNotFoundException>(() => _scene.Spawner.Despawn(stray));
            Assert.Throws<InvalidOperationException>(() => ObjectIndexer.GetObjectByName("CHA_AR_Bear"));
            Assert.Null(ObjectIndexer.GetMovableObjectById("guid-bear"));
            Assert.Null(indexer.GetInfo("CHA_Nobody", indexer.CharsInfo));
        }
    }
}
