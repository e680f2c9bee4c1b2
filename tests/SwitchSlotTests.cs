/*
 * Tests taps and drags on switches, slots and doors in a scene built per test. Static places an
 * 0.8-unit box carrying a component and registers its guid when one is given. Tap clicks at the
 * target's screen point and steps one frame, while Drags moves movable objects looked up by name.
 * Objects are added before _scene.Start and checked after it, through their targets' active
 * states, events, rotation and Animator parameters.
 */
using System.Collections.Generic;
using DRARITEC.Animation;
using DRARITEC.Audio;
using DRARITEC.Events;
using DRARITEC.Manipulation.Controllers;
using DRARITEC.Manipulation.Drop;
using DRARITEC.Manipulation.Interfaces;
using DRARITEC.Manipulation.Switch;
using Example;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    public class SwitchSlotTests
    {
        /// <summary>
        /// The initializer runs for each test instance, and xUnit makes one instance per test, so
        /// every test starts with a new scene.
        /// </summary>
        private ExampleScene _scene = TestScene.Create();

        private T Static<T>(GameObject parent, string name, Vector3 center, string guid = null) where T : Component
        {
            var component = Drags.Box(parent, name, center, Vector3.one * 0.8f).AddComponent<T>();
            // Without a guid no SceneObject id is registered, as the socket test relies on.
            if (guid != null)
            {
                _scene.AddGuid(component.GetComponent<UnityDI.SceneObjectBinding.SceneObject>(), guid);
            }
            return component;
        }

        private ActiveStateSwitch Lamp(out GameObject light, bool saveState = true)
        {
            var lamp = Static<ActiveStateSwitch>(_scene.Static, "Lamp", new Vector3(-3f, 0.4f, 0f), "guid-lamp");
            light = ExampleScene.Child(lamp.gameObject, "Light");
            ExampleScene.Set(lamp, "_targets", new[] { light });
            ExampleScene.Set(lamp, "_sound", Sound.Switch);
            ExampleScene.Set(lamp, "_saveState", saveState);
            lamp.gameObject.AddComponent<SwitchOnTap>();
            return lamp;
        }

        private void Tap(Component target)
        {
            // Click must report a hit, so a tap that misses fails here rather than at a later
            // assertion.
            Assert.True(EventSystem.current.Click(Drags.Screen(_scene, target.transform.position)));
            TestScene.Step(1);
        }

        private static MovableObject Movable(string name) => GameObject.Find(name).GetComponent<MovableObject>();

        /// <summary>
        /// A tap on the lamp lights it with its sound; the game's save keeps the state for the
        /// next visit unless the switch opts out of saving.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TapSwitchesLampAndTheSaveKeepsIt(bool saveState)
        {
            var lamp = Lamp(out var light, saveState);
            _scene.Start();
            Assert.False(light.activeSelf);

            Tap(lamp);

            Assert.True(light.activeSelf);
            var source = lamp.GetComponent<AudioSource>();
            Assert.True(source.isPlaying);
            Assert.Equal("Switch", source.clip.name);

            _scene.ObjectIndexer.PanelState.Characters.Add("CHA_Bear", "LOC_Room");
            _scene.ObjectIndexer.PanelState.Clothes.Add("CLO_Hat", "LOC_Room");
            // The engine is paused before the next scene is built. The rebuilt lamp shows the
            // saved lit state only when saveState is true.
            Engine.Pause(true);
            _scene = ExampleScene.Create("LOC_Room");
            Lamp(out light, saveState);
            _scene.Start();
            Assert.Equal(saveState, light.activeSelf);
        }

        /// <summary>
        /// A key put into the lock opens the door and taken out closes it again, with the door's
        /// animator or, without one, its rotation.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void KeyInLockOpensDoorAndOutClosesIt(bool animator)
        {
            // The lock's ObjectActivateController drives the door, and PROP_Key is the only name
            // in its Activators list.
            var controller = Static<ObjectActivateController>(_scene.Static, "Lock", new Vector3(-3f, 0.4f, 0f), "guid-lock");
            var door = Static<AnimationOpenCloseSwitch>(_scene.Static, "Door", new Vector3(-3f, 2f, -3f), "guid-door");
            var rotation = door.gameObject.AddComponent<AnimationRotation>();
            ExampleScene.Set(rotation, "_openAngles", new Vector3(0f, 90f, 0f));
            ExampleScene.Set(door, "_animation", rotation);
            // The AnimationRotation turns the door to 90 degrees on y either way; with an
            // Animator, its IsOpened bool follows as well.
            if (animator)
            {
                ExampleScene.Set(door, "_animator", door.gameObject.AddComponent<Animator>());
            }
            ExampleScene.Set(controller, "Objects", new[] { door.gameObject });
            ExampleScene.Set(controller, "Activators", new[] { "PROP_Key" });
            _scene.AddMovable<MovableObject>(_scene.Props, "PROP_Key", new Vector3(-1f, 0f, 2f), "guid-key")
                .gameObject.AddComponent<ActivatingItem>();
            var opened = new List<bool>();
            door.OnSwitch += closed => opened.Add(!closed);
            _scene.Start();
            // The ball also carries ActivatingItem, so only the Activators name list keeps it from
            // opening the door.
            Movable("PROP_Ball").gameObject.AddComponent<ActivatingItem>();

            // The ball is not named in Activators: it sits in the slot and the door stays shut.
            Drags.Drag(_scene, Movable("PROP_Ball"), controller.transform.position);
            Assert.Equal(Movable("PROP_Ball"), controller.GetComponent<SlotDropDetector>().AttachedMovableObject);
            // IsActive is true while the door is shut, as the later assertions pair it with a
            // rotation of 0.
            Assert.True(door.IsActive());

            Drags.Drag(_scene, Movable("PROP_Ball"), new Vector3(2f, 0f, 0f));
            Drags.Drag(_scene, Movable("PROP_Key"), controller.transform.position);
            // Ten steps let the rotation reach its end angle.
            TestScene.Step(10);
            Assert.False(door.IsActive());
            Assert.Equal(90f, door.transform.localRotation.eulerAngles.y, 1);
            if (animator)
            {
                Assert.True(door.GetComponent<Animator>().GetBool("IsOpened"));
            }

            Drags.Drag(_scene, Movable("PROP_Key"), new Vector3(-1f, 0f, 2f));
            TestScene.Step(10);
            Assert.True(door.IsActive());
            Assert.Equal(0f, door.transform.localRotation.eulerAngles.y, 1);
            // OnSwitch passes closed, so the list records opened first, then closed.
            Assert.Equal(new[] { true, false }, opened);
            if (animator)
            {
                Assert.False(door.GetComponent<Animator>().GetBool("IsOpened"));
            }
        }

        /// <summary>
        /// A tap on the door opens it, the next closes it: both its events and Closed tell the same.
        /// </summary>
        [Fact]
        public void TapsOpenAndCloseTheDoor_EveryReportAgrees()
        {
            var door = Static<AnimationOpenCloseSwitch>(_scene.Static, "Door", new Vector3(-3f, 0.4f, 0f), "guid-door");
            door.gameObject.AddComponent<SwitchOnTap>();
            var reports = new List<string>();
            door.OnSwitch += closed => reports.Add("OnSwitch " + closed);
            door.SwitchCallback += closed => reports.Add("SwitchCallback " + closed + " Closed " + door.Closed);
            _scene.Start();

            // Both reports carry the same value for each tap, and Closed already matches it when
            // SwitchCallback runs.
            Tap(door);
            Tap(door);

            Assert.Equal(new[] { "OnSwitch False", "SwitchCallback False Closed False", "OnSwitch True", "SwitchCallback True Closed True" }, reports);
        }

        /// <summary>
        /// A tap on the socket lights it and the bulb in it; a lit bulb taken out turns both off, an
        /// unlit one leaves them as they are.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void BulbAndSocketSwitchTogether(bool lit)
        {
            // The socket's guid goes on the ActiveStateSwitch added after Static, so Static is
            // called without one.
            var socket = Static<BulbSocketSwitchController>(_scene.Static, "Socket", new Vector3(-3f, 0.4f, 0f));
            var socketSwitch = socket.gameObject.AddComponent<ActiveStateSwitch>();
            _scene.AddGuid(socketSwitch, "guid-socket");
            var socketLight = ExampleScene.Child(socket.gameObject, "SocketLight");
            ExampleScene.Set(socketSwitch, "_targets", new[] { socketLight });
            var slot = Static<SlotDropDetector>(socket.gameObject, "BulbSlot", new Vector3(-3f, 1f, 0f), "guid-slot");
            // The bulb starts inside the slot, so it is attached once the scene starts.
            var bulb = _scene.AddMovable<MovableObject>(slot.gameObject, "PROP_Bulb", new Vector3(-3f, 1f, 0f), "guid-bulb");
            var bulbSwitch = bulb.gameObject.AddComponent<ActiveStateSwitch>();
            _scene.AddGuid(bulbSwitch, "guid-bulb-switch");
            var glow = ExampleScene.Child(bulb.gameObject, "Glow");
            ExampleScene.Set(bulbSwitch, "_targets", new[] { glow });
            var flash = socket.gameObject.AddComponent<SingleActionAnimationController>();
            ExampleScene.Set(flash, "_animator", socket.gameObject.AddComponent<Animator>());
            ExampleScene.Set(flash, "_stateName", "Flash");
            ExampleScene.Set(socket, "_slot", slot);
            ExampleScene.Set(socket, "_switch", socketSwitch);
            ExampleScene.Set(socket, "_bulbSwitcher", flash);
            _scene.Start();
            Assert.True(bulb.IsAttached);

            if (lit)
            {
                // The tap lights both the socket and the bulb's glow, and plays the Flash state.
                Tap(socket);
                Assert.True(socketLight.activeSelf);
                Assert.True(glow.activeSelf);
                Assert.True(socket.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Flash"));
            }

            // Dragging the bulb out empties the slot and rests the bulb at y 0.1. Both lights end
            // off: a lit pair is switched off, and an unlit pair stays as it was.
            Drags.Drag(_scene, bulb, new Vector3(-3f, 0f, 2f));

            Assert.False(bulb.IsAttached);
            Assert.Null(slot.AttachedMovableObject);
            Assert.Equal(0.1f, bulb.transform.position.y, 3);
            Assert.False(socketLight.activeSelf);
            Assert.False(glow.activeSelf);
        }
    }
}
