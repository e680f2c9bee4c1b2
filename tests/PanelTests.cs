/*
 * Checks how the character and cloth panels take, refuse and show movable objects. Create builds
 * an example scene, wires both panels onto fresh child objects through ExampleScene.Set and can
 * seed a saved panel state in PlayerPrefs. Each test then calls the scene's Start, which fills the
 * panels, and inspects the icons, object positions and the indexer's PanelState. Objects a panel
 * holds are parked at y -3000, and Find filters them out by height. Create must run before Start,
 * and any extra PlayerPrefs entries go between the two.
 */
using System.Linq;
using DRARITEC.Accessory;
using DRARITEC.Manipulation.Controllers;
using DRARITEC.Manipulation.Drop;
using DRARITEC.UI;
using Example;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The character and cloth panels, filled when the serializer's Load sends ManualStart.
    /// </summary>
    public class PanelTests
    {
        /// <summary>
        /// Product id of the team purchase; the first test marks it bought both in PlayerPrefs
        /// under the "IAP_" prefix and in StandInStore.Owned.
        /// </summary>
        private const string Team = "com.fenbemex.bears3.team";
        private ExampleScene _scene;
        private CharacterPanel _characters;
        private ClothPanel _clothes;
        /// <summary>
        /// Kept so the craft test can drop an object on it directly.
        /// </summary>
        private CraftDropDetector _craftButton;
        /// <summary>
        /// Parent of the plate and cloth images; Create leaves it inactive so the craft test can
        /// see it switch on.
        /// </summary>
        private GameObject _craftCloth;
        /// <summary>
        /// The flying cloth image whose overrideSprite and position the craft test checks.
        /// </summary>
        private Image _cloth;

        /// <summary>
        /// The example scene with both panels in its UI, and a saved panel state when given.
        /// </summary>
        private void Create(string panelState = null, bool keepSave = false)
        {
            // With keepSave the scene comes from ExampleScene.Create with a location name; the
            // save-and-load test rebuilds through this branch and expects the panels to come back
            // unchanged.
            _scene = keepSave ? ExampleScene.Create("LOC_Room") : TestScene.Create();
            // The state must be in PlayerPrefs before Start, because the panels are filled from it
            // then.
            if (panelState != null)
            {
                // The caller's fragment joins a fixed Format 27 header with empty GroupStates; for
                // example "\"Clothes\":{}" yields {"Format":27,"GroupStates":[],"Clothes":{}}.
                PlayerPrefs.SetString("State_Panel", "{\"Format\":27,\"GroupStates\":[]," + panelState + "}");
            }
            _characters = Panel<CharacterPanel>("CharacterPanel", Icon<CharacterPanelIcon>("CharacterIcon"));
            var icon = (CharacterPanelIcon)Get(_characters, "_iconPrefab");
            // Each slot Image sits under a "<slot>Frame" child; the prerender test reads the
            // frame's active flag to tell a filled slot from an empty one.
            foreach (var slot in new[] { "_characterSlotLeftHand", "_characterSlotRightHand", "_characterSlotHead" })
            {
                ExampleScene.Set(icon, slot, ExampleScene.Child(ExampleScene.Child(icon.gameObject, slot + "Frame"), slot).AddComponent<Image>());
            }

            _clothes = Panel<ClothPanel>("ClothPanel", Icon<PanelIcon>("ClothIcon"));
            // The button detector is the drop target the craft test uses; the panel detector is
            // only wired in.
            _craftButton = ExampleScene.Child(_scene.Ui, "CraftButton").AddComponent<CraftDropDetector>();
            ExampleScene.Set(_clothes, "_craftDropDetectorButton", _craftButton);
            ExampleScene.Set(_clothes, "_craftDropDetectorPanel", ExampleScene.Child(_scene.Ui, "CraftPanel").AddComponent<CraftDropDetector>());
            var hint = ExampleScene.Child(_scene.Ui, "CraftHint").AddComponent<CraftPanelHint>();
            ExampleScene.Set(hint, "_craftHolder", ExampleScene.Child(hint.gameObject, "Holder"));
            ExampleScene.Set(_clothes, "_craftPanelHint", hint);
            _craftCloth = ExampleScene.Child(_scene.Ui, "CraftCloth");
            ExampleScene.Set(_clothes, "_craftCloth", _craftCloth.AddComponent<RectTransform>());
            var plate = ExampleScene.Child(_craftCloth, "Plate");
            plate.AddComponent<RectTransform>();
            ExampleScene.Set(_clothes, "_craftPlate", plate.AddComponent<Image>());
            var cloth = ExampleScene.Child(_craftCloth, "Cloth");
            cloth.AddComponent<RectTransform>();
            _cloth = cloth.AddComponent<Image>();
            ExampleScene.Set(_clothes, "_cloth", _cloth);
            // Done last so the parts are built while active; the craft test expects the panel to
            // turn it on.
            _craftCloth.SetActive(false);
        }

        /// <summary>
        /// Builds a panel under the UI root with a Content rect and the given icon prefab, so Start
        /// has a place to spawn icons.
        /// </summary>
        private T Panel<T>(string name, PanelIcon iconPrefab) where T : PanelScroll
        {
            var gameObject = ExampleScene.Child(_scene.Ui, name);
            gameObject.AddComponent<RectTransform>();
            var panel = gameObject.AddComponent<T>();
            ExampleScene.Set(panel, "_content", ExampleScene.Child(gameObject, "Content").AddComponent<RectTransform>());
            ExampleScene.Set(panel, "_iconPrefab", iconPrefab);
            return panel;
        }

        /// <summary>
        /// The icon prefab lives under the scene's Prefabs root and gets a child Image that the
        /// icon shows its sprite in.
        /// </summary>
        private PanelIcon Icon<T>(string name) where T : PanelIcon
        {
            var gameObject = ExampleScene.Child(_scene.Prefabs, name);
            gameObject.AddComponent<RectTransform>();
            var icon = gameObject.AddComponent<T>();
            ExampleScene.Set(icon, "_image", ExampleScene.Child(gameObject, "Image").AddComponent<Image>());
            return icon;
        }

        /// <summary>
        /// Reads a private instance field by reflection.
        /// </summary>
        private static object Get(object target, string field)
        {
            var type = target.GetType();
            // GetField with NonPublic does not return private fields declared on a base class, so
            // the search climbs BaseType until a type declares the field.
            while (type.GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance) == null)
            {
                type = type.BaseType;
            }
            return type.GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(target);
        }

        /// <summary>
        /// Icon order matters: the tests compare these arrays to check the panels' sort order.
        /// </summary>
        private static string[] Names(PanelScroll panel)
        {
            return panel.Icons.Select(i => i.MovableObject.name).ToArray();
        }

        /// <summary>
        /// Finds the scene object by name, skipping any copy a panel has parked at y -3000, so the
        /// result is the one still in the room.
        /// </summary>
        private static MovableObject Find(string name)
        {
            return Object.FindObjectsOfType<MovableObject>().First(m => m.name == name && m.transform.position.y > -1000f);
        }

        [Theory]
        [InlineData(false, new[] { "CHA_Bunny(Clone)", "CHA_Bear" })]
        [InlineData(true, new[] { "CHA_Bear" })]
        public void Init_FillsPanelsFromPanelStateInItsOrder_UnpaidTeamCharacterAsCopy(bool teamPurchased, string[] characters)
        {
            // Bunny is saved in the room and bear in the garden; of the clothes only the scarf is
            // saved in the panel, so it is the only cloth icon.
            Create("\"Characters\":{\"CHA_Bunny\":\"LOC_Room\",\"CHA_Bear\":\"LOC_Garden\"},\"Clothes\":{\"CLO_Scarf\":\"LOC_Panel\",\"CLO_Hat\":\"LOC_Room\"}");
            // Both the PlayerPrefs flag and the store entry are set here, after Create and before
            // Start, so the panels see the purchase when they fill.
            if (teamPurchased)
            {
                PlayerPrefs.SetInt("IAP_" + Team, 1);
                StandInStore.Owned[Team] = "kept-team-receipt";
            }
            _scene.Start();

            // Unpaid, the panel shows a clone of the bunny ahead of the bear; paid, only the bear
            // is listed.
            Assert.Equal(characters, Names(_characters));
            Assert.Equal(new[] { "CLO_Scarf" }, Names(_clothes));
            // The last icon's object has been parked far below the scene.
            Assert.Equal(-3000f, _characters.Icons.Last().MovableObject.transform.position.y);
            // The room's bunny is never the object in the first icon: unpaid, that icon holds the
            // clone.
            Assert.True(Find("CHA_Bunny") != _characters.Icons.First().MovableObject);
        }

        [Fact]
        public void TryToTransmit_TakesFreeClothInSortOrder_RefusesOthers_DestroysOneAlreadyIn()
        {
            Create();
            _scene.Start();
            var hat = Find("CLO_Hat");
            var ball = Find("PROP_Ball");
            var bear = Find("CHA_Bear");
            var scarf = _clothes.Icons.Single().MovableObject;
            Assert.Equal("CLO_Scarf", scarf.name);

            // A prop and a character are refused by the cloth panel, and a cloth by the character
            // panel.
            Assert.False(_clothes.TryToTransmitMovableObjectFromGame(ball));
            Assert.False(_clothes.TryToTransmitMovableObjectFromGame(bear));
            Assert.False(_characters.TryToTransmitMovableObjectFromGame(hat));
            var slot = ExampleScene.Child(bear.gameObject, "Head").AddComponent<SlotDropDetector>();
            // While the hat sits in the bear's head slot the cloth panel refuses it; Reject frees
            // it, and then the panel takes it.
            Assert.True(slot.TryDrop(hat));
            Assert.False(_clothes.TryToTransmitMovableObjectFromGame(hat));
            slot.Reject();
            Assert.True(_clothes.TryToTransmitMovableObjectFromGame(hat));
            // A second object named like the scarf, which the panel already holds.
            var copy = Object.Instantiate(scarf);
            copy.name = scarf.name;
            // The copy is accepted, yet after Engine.Step it no longer exists, and the panel still
            // lists one scarf.
            Assert.True(_clothes.TryToTransmitMovableObjectFromGame(copy));
            // Unity destroys objects at the end of a frame, so a step is needed before copy
            // compares equal to null.
            Engine.Step();

            // The hat is sorted ahead of the scarf.
            Assert.Equal(new[] { "CLO_Hat", "CLO_Scarf" }, Names(_clothes));
            Assert.Equal(-3000f, hat.transform.position.y);
            Assert.Equal("LOC_Panel", _scene.ObjectIndexer.PanelState.Clothes["CLO_Hat"]);
            Assert.True(copy == null);
        }

        /// <summary>
        /// A finger lets the hat and the bear go over their panels (boxes in front of the camera),
        /// which take them; the hat over the character panel is refused and lands. A save and a load
        /// keep both in the panels.
        /// </summary>
        [Fact]
        public void DroppedOnThePanels_ClothAndCharacterAreTaken_AClothOnTheCharacterPanelIsNot()
        {
            Create();
            // The two panels are boxes at these points in front of the camera; Drags.Drag releases
            // an object at a given point.
            var characterPanel = new Vector3(-3f, 2f, 4f);
            var clothPanel = new Vector3(3f, 2f, 4f);
            _characters.gameObject.AddComponent<BoxCollider>().size = new Vector3(1.5f, 1f, 0.2f);
            _characters.transform.position = characterPanel;
            _clothes.gameObject.AddComponent<BoxCollider>().size = new Vector3(1.5f, 1f, 0.2f);
            _clothes.transform.position = clothPanel;
            _scene.Start();
            var hat = Find("CLO_Hat");
            var bear = Find("CHA_Bear");
            var panelState = _scene.ObjectIndexer.PanelState;

            Drags.Drag(_scene, hat, characterPanel);
            Assert.Equal(0.1f, hat.transform.position.y, 3); // landed on the floor
            // A refused drop leaves the saved location at LOC_Room.
            Assert.Equal("LOC_Room", panelState.Clothes["CLO_Hat"]);
            Drags.Drag(_scene, hat, clothPanel);
            Drags.Drag(_scene, bear, characterPanel);

            Assert.Equal(new[] { "CLO_Hat", "CLO_Scarf" }, Names(_clothes));
            Assert.Equal(new[] { "CHA_Bear", "CHA_Bunny" }, Names(_characters));
            Assert.Equal(-3000f, hat.transform.position.y);
            Assert.Equal(-3000f, bear.transform.position.y);
            Assert.Equal("LOC_Panel", panelState.Clothes["CLO_Hat"]);
            Assert.Equal("LOC_Panel", panelState.Characters["CHA_Bear"]);

            // The engine is paused before the scene is rebuilt from the saved state; both panels
            // must then list the same objects in the same order.
            Engine.Pause(true);
            Create(keepSave: true);
            _scene.Start();
            Assert.Equal(new[] { "CLO_Hat", "CLO_Scarf" }, Names(_clothes));
            Assert.Equal(new[] { "CHA_Bear", "CHA_Bunny" }, Names(_characters));
        }

        [Fact]
        public void TryToTransmit_CharacterFromSlot_IconShowsPrerenderOfWhatItHolds()
        {
            Create();
            _scene.Start();
            var bear = (CharacterMovableObject)Find("CHA_Bear");
            var ball = Find("PROP_Ball");
            // A 2x2 sprite put on the ball's prerender, so its identity can be checked on the
            // icon.
            var sprite = Sprite.Create(new Texture2D(2, 2), new Rect(0f, 0f, 2f, 2f), Vector2.zero);
            ExampleScene.Set(ball.gameObject.AddComponent<SlotPrerender>(), "_sprite", sprite);
            // The ball goes into the left hand; the head gets a slot with nothing in it, and the
            // right hand gets no slot.
            ExampleScene.Child(bear.gameObject, "LeftHand").AddComponent<SlotDropDetector>().TryDrop(ball);
            ExampleScene.Child(bear.gameObject, "Head").AddComponent<SlotDropDetector>();
            var seat = ExampleScene.Child(_scene.Static, "Seat").AddComponent<SlotDropDetector>();
            // The bear sits in a seat, so taking it into the panel must also clear the seat.
            seat.TryDrop(bear);

            Assert.True(_characters.TryToTransmitMovableObjectFromGame(bear));

            Assert.Null(seat.AttachedMovableObject);
            Assert.Equal("LOC_Panel", _scene.ObjectIndexer.PanelState.Characters["CHA_Bear"]);
            var icon = (CharacterPanelIcon)_characters.Icons.First(i => i.MovableObject == bear);
            // The left-hand image shows the ball's prerender sprite, and its frame is on.
            var left = (Image)Get(icon, "_characterSlotLeftHand");
            Assert.Same(sprite, left.sprite);
            Assert.True(left.transform.parent.gameObject.activeSelf);
            // The empty head slot and the right hand, which has no slot, both keep their frames
            // off.
            Assert.False(((Image)Get(icon, "_characterSlotHead")).transform.parent.gameObject.activeSelf);
            Assert.False(((Image)Get(icon, "_characterSlotRightHand")).transform.parent.gameObject.activeSelf);
        }

        [Fact]
        public void Craft_ActivatesClothIcon_FliesCraftedClothToItWithSound()
        {
            Create();
            _scene.Start();
            var icon = _clothes.Icons.Single();
            // The icon starts hidden so the test can see crafting switch it on.
            icon.gameObject.SetActive(false);

            // Dropping the ball on the craft button starts crafting.
            Assert.True(_craftButton.TryDrop(Find("PROP_Ball")));
            // After 10 steps the flying cloth is shown with the icon's sprite while the CraftCloth
            // clip plays on the camera's AudioSource.
            TestScene.Step(10);
            var source = _scene.Camera.GetComponent<AudioSource>();

            Assert.True(icon.gameObject.activeSelf);
            Assert.True(_craftCloth.activeSelf);
            Assert.Same(icon.Sprite, _cloth.overrideSprite);
            Assert.Equal("CraftCloth", source.clip.name);
            Assert.True(source.isPlaying);
            // After 20 more steps the flight is over: the cloth sits on the icon's position and
            // its parent is hidden again.
            TestScene.Step(20);
            Assert.False(_craftCloth.activeSelf);
            Assert.Equal(icon.transform.position, _cloth.transform.position);
        }
    }
}
