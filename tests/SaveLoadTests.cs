/*
 * Checks that PlayerPrefsStateSerializer saves a scene and the panel, and that loading them in a
 * freshly created scene restores them. States are either written by a real Save or stored directly
 * as JSON under State_ plus a key. Loading runs inside scene.Start and matches saved entries to
 * objects by guid and name, so every test adds its objects before Start. The tests then tell a
 * scene's authored designer object apart from the live object that ObjectIndexer returns by name,
 * because a load can replace the one with the other.
 */
using System;
using System.IO;
using System.Linq;
using DRARITEC.Manipulation.Controllers;
using DRARITEC.Manipulation.Drop;
using DRARITEC.Manipulation.Switch;
using DRARITEC.Spawn;
using DRARITEC.State;
using Example;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// PlayerPrefsStateSerializer saves scenes and the panel, and the start's Load restores
    /// them in each of its branches.
    /// </summary>
    public class SaveLoadTests
    {
        private static ActiveStateSwitch AddSwitch(ExampleScene scene, string guid)
        {
            // The lamp's only target is its Light child, so after a load that child's active state
            // shows the restored switch state.
            var lamp = ExampleScene.Child(scene.Static, "Lamp").AddComponent<ActiveStateSwitch>();
            ExampleScene.Set(lamp, "_targets", new[] { ExampleScene.Child(lamp.gameObject, "Light") });
            scene.AddGuid(lamp, guid);
            return lamp;
        }

        private static void Store(string key, object state)
        {
            // Uses the same key form that Save writes, so a test can arrange stored state without
            // running a save.
            PlayerPrefs.SetString("State_" + key, JsonConvert.SerializeObject(state));
        }

        private static MovableObjectState Group(string name, string guid, bool extra = false, string slot = null)
        {
            // One part that shares the group's own guid. Extra marks a spawned copy, and SlotGuid
            // names the slot the object sits in.
            return new MovableObjectState { Name = name, Guid = guid, Extra = extra, SlotGuid = slot, Parts = { new PartState { Guid = guid } } };
        }

        private static MovableObject Designer(GameObject root, string name)
        {
            // Includes inactive children, because a load may deactivate the designer object.
            return root.GetComponentsInChildren<MovableObject>(true).First(mo => mo.name == name);
        }

        private static MovableObject Active(string name)
        {
            // Returns the live object, which after a load may be a different instance from the
            // designer one.
            return ObjectIndexer.GetObjectByName(name);
        }

        [Fact]
        public void ASavedGameComesBackInAFreshScene()
        {
            var scene = TestScene.Create();
            var lamp = AddSwitch(scene, "guid-lamp");
            scene.Start();
            // Nothing has been saved yet, so the serializer reports clear.
            Assert.True(scene.StateSerializer.IsClear);
            Assert.Equal(new[] { "CHA_Bear", "CHA_Bunny" }, scene.ObjectIndexer.AllCharacters.Select(c => c.name).OrderBy(n => n));
            Assert.Equal(new[] { "CLO_Hat", "CLO_Scarf" }, scene.ObjectIndexer.AllClothes.Select(c => c.name).OrderBy(n => n));

            // The panel's places, as CharacterPanel/ClothPanel record them; the hat is in the panel.
            var panel = scene.ObjectIndexer.PanelState;
            panel.Characters.Add("CHA_Bear", "LOC_Room");
            panel.Characters.Add("CHA_Bunny", "LOC_Garden");
            panel.Clothes.Add("CLO_Hat", "LOC_Panel");
            panel.Clothes.Add("CLO_Scarf", "LOC_Garden");
            // The load must restore this y exactly.
            Active("CLO_Hat").transform.position = new Vector3(0f, -3000f, 0f);
            Active("CHA_Bear").transform.position = new Vector3(-1f, 0f, -1f);
            Active("PROP_Ball").transform.position = new Vector3(3f, 0f, 1f);
            // A spawned extra ball is saved with its guid and Extra flag, and must come back as
            // exactly one extra PROP_Ball.
            var extra = scene.Spawner.Spawn("PROP_Ball", new Vector3(1f, 0f, -1f), Quaternion.identity, true, SpawnReason.Generator);
            lamp.Switch();
            scene.Camera.transform.position = new Vector3(4f, 5f, 10f);
            scene.StateSerializer.Save("LOC_Room");

            // A fresh scene on the same PlayerPrefs; the lamp is added again under the same guid
            // so that its saved state can find it.
            var again = ExampleScene.Create("LOC_Room");
            lamp = AddSwitch(again, "guid-lamp");
            again.Start();

            Assert.False(again.StateSerializer.IsClear);
            Assert.Equal(new Vector3(3f, 0f, 1f), Active("PROP_Ball").transform.position);
            var copy = ObjectIndexer.GetMovableObjectById(extra.UniqueId.Guid);
            Assert.True(copy.UniqueId.Extra);
            Assert.Equal(new Vector3(1f, 0f, -1f), copy.transform.position);
            Assert.Equal(1, again.ObjectIndexer.CountOfExtraElement("PROP_Ball"));
            Assert.Equal(new Vector3(-1f, 0f, -1f), Active("CHA_Bear").transform.position);
            Assert.Equal(-3000f, Active("CLO_Hat").transform.position.y);
            Assert.NotNull(Active("CHA_Bunny"));
            Assert.True(lamp.TapState);
            Assert.True(lamp.transform.GetChild(0).gameObject.activeSelf);
            Assert.Equal(new Vector3(4f, 5f, 10f), again.Camera.transform.position);
            Assert.Equal("LOC_Panel", again.ObjectIndexer.PanelState.Clothes["CLO_Hat"]);
            Assert.Equal("LOC_Garden", again.ObjectIndexer.PanelState.Characters["CHA_Bunny"]);
        }

        [Fact]
        public void ASceneWithoutAScrollControllerComesBackToo()
        {
            var scene = TestScene.Create();
            var lamp = AddSwitch(scene, "guid-lamp");
            // The scroll controller is removed in both scenes, so both the save and the load run
            // without it.
            UnityEngine.Object.DestroyImmediate(scene.Camera.GetComponent<QuabeVia.Controller.Camera.BaseScrollController>());
            scene.Start();
            scene.ObjectIndexer.PanelState.Characters.Add("CHA_Bear", "LOC_Room");
            scene.ObjectIndexer.PanelState.Clothes.Add("CLO_Hat", "LOC_Room");
            lamp.Switch();
            scene.StateSerializer.Save("LOC_Room");

            var again = ExampleScene.Create("LOC_Room");
            lamp = AddSwitch(again, "guid-lamp");
            UnityEngine.Object.DestroyImmediate(again.Camera.GetComponent<QuabeVia.Controller.Camera.BaseScrollController>());
            again.Start();

            Assert.False(again.StateSerializer.IsClear);
            Assert.True(lamp.transform.GetChild(0).gameObject.activeSelf); // ManualStart ran
        }

        [Fact]
        public void AFirstVisitKeepsTheDesignerObjectsThePanelPlacesHere()
        {
            var scene = TestScene.Create();
            // Only the panel and the garden are stored, so this is a first visit to the room:
            // IsSceneClear("LOC_Room") holds while the serializer as a whole is not clear.
            var panel = new PanelState(PlayerPrefsStateSerializer.SaveFormat);
            panel.Characters.Add("CHA_Bear", "LOC_Garden");
            panel.Characters.Add("CHA_Bunny", "LOC_Room");
            panel.Clothes.Add("CLO_Hat", "LOC_Room");
            panel.Clothes.Add("CLO_Scarf", "LOC_Panel");
            var scarf = Group("CLO_Scarf", "guid-scarf");
            scarf.Parts[0].State = new ObjectState { { "Position", new[] { 0f, -3000f, 0f } } };
            panel.GroupStates.Add(scarf);
            Store("Panel", panel);
            var garden = new SceneState(PlayerPrefsStateSerializer.SaveFormat);
            garden.GroupStates.Add(Group("PROP_Ball", "guid-garden-ball", true));
            Store("LOC_Garden", garden);
            var designerBear = Designer(scene.Characters, "CHA_Bear");
            var designerHat = Designer(scene.Props, "CLO_Hat");
            scene.Start();

            // The bear is placed in the garden, so its designer copy is deactivated and a
            // different live CHA_Bear exists. The hat is placed here and keeps its designer
            // object. The scarf comes back from the panel's GroupStates with its guid and y, and
            // the garden's extra ball is counted.
            var indexer = scene.ObjectIndexer;
            Assert.False(scene.StateSerializer.IsClear);
            Assert.True(scene.StateSerializer.IsSceneClear("LOC_Room"));
            Assert.False(designerBear.gameObject.activeSelf);
            Assert.NotSame(designerBear, Active("CHA_Bear"));
            Assert.Contains(designerHat, indexer.AllClothes);
            Assert.Contains(indexer.AllCharacters, c => c.name == "CHA_Bunny");
            Assert.Equal("guid-scarf", Active("CLO_Scarf").UniqueId.Guid);
            Assert.Equal(-3000f, Active("CLO_Scarf").transform.position.y);
            Assert.Equal(1, indexer.CountOfExtraElement("PROP_Ball"));
        }

        [Fact]
        public void TheArSceneCreatesItsObjectsAndNeverSavesThePanel()
        {
            var scene = TestScene.Create("LOC_ARKIT");
            // In LOC_ARKIT the designer prop is deactivated and the AR bear is created and listed
            // first among all characters. Saving writes the scene key but no State_Panel.
            var designerProp = scene.AddMovable<ArMovableObject>(scene.Props, "PROP_Key", Vector3.zero, "guid-ar-key");
            scene.Start();

            Assert.False(designerProp.gameObject.activeSelf);
            Assert.Equal(new[] { "CHA_AR_Bear" }, scene.ObjectIndexer.AllARCharacters.Select(c => c.name));
            Assert.Equal(new[] { "CHA_Bear", "CHA_Bunny" }, scene.ObjectIndexer.AllCharacters.Select(c => c.name).OrderBy(n => n));
            Assert.Same(scene.ObjectIndexer.AllARCharacters[0], scene.ObjectIndexer.GetAllChar[0]);

            scene.StateSerializer.Save("LOC_ARKIT");
            Assert.True(PlayerPrefs.HasKey("State_LOC_ARKIT"));
            Assert.False(PlayerPrefs.HasKey("State_Panel"));
        }

        [Fact]
        public void DesignerObjectsTheSaveLacksLeaveWhenCarriedAwayPastTheirLimitOrInASavedSlot()
        {
            var scene = TestScene.Create();
            var bulb = scene.AddMovable<MovableObject>(scene.Props, "PROP_Bulb", new Vector3(0f, 0f, 3f), "guid-bulb");
            var key = scene.AddMovable<MovableObject>(scene.Props, "PROP_Key", new Vector3(2f, 0f, 2f), "guid-key");
            var hook = ExampleScene.Child(scene.Static, "Hook").AddComponent<SlotDropDetector>();
            scene.AddGuid(hook, "guid-hook");
            var stone = scene.AddMovable<MovableObject>(hook.gameObject, "PROP_Stone", Vector3.zero, "guid-stone");

            var panel = new PanelState(PlayerPrefsStateSerializer.SaveFormat);
            panel.Characters.Add("CHA_Bear", "LOC_Room");
            panel.Clothes.Add("CLO_Hat", "LOC_Room");
            Store("Panel", panel);
            // ScrollPosition is taken from the camera's current position, so restoring it leaves
            // the camera where it is.
            var room = new SceneState(PlayerPrefsStateSerializer.SaveFormat) { ScrollPosition = new SerializedVector3(scene.Camera.transform.position) };
            room.GroupStates.Add(Group("PROP_Key", "guid-key", false, "guid-hook"));
            room.GroupStates.Add(Group("PROP_Bulb", "guid-saved-bulb", true));
            Store("LOC_Room", room);
            var garden = new SceneState(PlayerPrefsStateSerializer.SaveFormat);
            garden.GroupStates.Add(Group("PROP_Ball", "guid-ball"));
            Store("LOC_Garden", garden);
            // The room save places the key in the hook slot and holds an extra bulb, while the
            // ball is saved in the garden. So the designer ball leaves, the designer bulb gives
            // way to the saved bulb, and the stone leaves because the key takes its slot. Key and
            // hook then point at each other.
            var ball = Designer(scene.Props, "PROP_Ball");
            scene.Start();

            Assert.False(ball.gameObject.activeSelf);
            Assert.False(bulb.gameObject.activeSelf);
            Assert.Equal("guid-saved-bulb", Active("PROP_Bulb").UniqueId.Guid);
            Assert.False(stone.gameObject.activeSelf);
            Assert.Same(key, hook.AttachedMovableObject);
            Assert.Same(hook, key.Slot);
        }

        [Theory]
        [InlineData("{ not json")]
        [InlineData("{\"Format\": 26}")]
        public void AnIncompatibleSaveResetsEverySceneAndResetRemovesTheKeys(string gardenJson)
        {
            // The room is saved validly, then the garden entry is replaced by malformed JSON or by
            // a Format the serializer rejects.
            var scene = TestScene.Create().Start();
            scene.StateSerializer.Save("LOC_Room");
            PlayerPrefs.SetString("State_LOC_Garden", gardenJson);

            // Console output is captured to read the reset message and is restored in finally,
            // even if the load throws.
            var previous = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                scene = ExampleScene.Create("LOC_Room").Start();
            }
            finally
            {
                Console.SetOut(previous);
            }

            Assert.Contains("INCOMPATIBLE SAVE. RESETTING", log.ToString());
            Assert.True(PlayerPrefs.HasKey("State_LOC_Room"));
            // One incompatible scene makes every scene load as clear, the valid room included,
            // though its key stays until Reset.
            Assert.True(scene.StateSerializer.IsSceneClear("LOC_Room"));

            // Reset removes every State_ key, including the panel's, but keeps SaveDate.
            scene.StateSerializer.Reset();
            Assert.False(PlayerPrefs.HasKey("State_LOC_Room"));
            Assert.False(PlayerPrefs.HasKey("State_LOC_Garden"));
            Assert.False(PlayerPrefs.HasKey("State_Panel"));
            Assert.True(PlayerPrefs.HasKey("SaveDate"));
        }
    }
}
