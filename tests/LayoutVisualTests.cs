/*
 * Exercises UI layout, visual effects, timers, visibility switching and engine sound one component
 * at a time. Each test builds its own scene, adds GameObjects and components, and sets private
 * fields with ExampleScene.Set before Start. It then advances frames with TestScene.Step and
 * checks transforms, material values, gizmo calls, active states or the AudioSource. Near compares
 * vectors to four decimal places because anchors, offsets and texture scales are all products or
 * quotients of floats.
 */
using System.Collections.Generic;
using DRARITEC.Audio;
using DRARITEC.Bears3;
using DRARITEC.Crafties.ArtTools;
using DRARITEC.SafeArea;
using DRARITEC.UI;
using Example;
using UnityEngine;
using UnityEngine.UI;
using WELDAZO.FX;
using Xunit;

namespace Tests
{
    /// <summary>UI layout, visual effects, timers, visibility and sound.</summary>
    public class LayoutVisualTests
    {
        /// <summary>
        /// Compares each component separately to four decimal places. Assert.Equal on whole Vector2
        /// values would require an exact match.
        /// </summary>
        private static void Near(Vector2 expected, Vector2 actual)
        {
            Assert.Equal(expected.x, actual.x, 4);
            Assert.Equal(expected.y, actual.y, 4);
        }

        private static GameObject Child(GameObject parent, string name) => ExampleScene.Child(parent, name);

        [Fact]
        public void CurtainController_ClosesRunsTheCallbackOnceAndOpens()
        {
            var scene = TestScene.Create();
            var curtain = Child(scene.Ui, "Curtain");
            curtain.AddComponent<RectTransform>();
            var controller = curtain.AddComponent<CurtainController>();
            var left = Child(curtain, "Left").AddComponent<RectTransform>();
            var right = Child(curtain, "Right").AddComponent<RectTransform>();
            right.localScale = new Vector3(2f, 1f, 1f);
            scene.Start();
            var calls = 0;

            // Four steps of 0.3 s put 1.2 s on the clock, and by then the curtain has closed and
            // the callback has run.
            controller.CloseOpenCurtain(() => calls++);
            TestScene.Step(4, 0.3f);

            // Half the UI's width (100), times the panel's scale twice.
            Assert.Equal(50f, left.position.x, 3);
            Assert.Equal(200f, right.position.x, 3);
            Assert.Equal(1, calls);
            // A further 1.5 s opens the curtain again. Both panels return to their starting x,
            // with Right still doubled by its scale, and the callback is not run a second time.
            TestScene.Step(5, 0.3f);
            Assert.Equal(0f, left.position.x, 3);
            Assert.Equal(100f, right.position.x, 3);
            Assert.Equal(1, calls);
        }

        [Fact]
        public void SafeArea_FitsItsRootsAnchorsToTheSafeAreaAsItChanges()
        {
            var scene = TestScene.Create();
            Screen.SetResolution(1125, 2436, true);
            // The anchors are the safe rect divided by the screen size. Min y is 88 / 2436, and
            // max y is (88 + 2248) / 2436 = 2336 / 2436.
            Screen.SetSafeArea(new Rect(0f, 88f, 1125f, 2248f));
            var root = Child(scene.Ui, "SafeRoot").AddComponent<RectTransform>();
            ExampleScene.Set(scene.Ui.AddComponent<SafeArea>(), "_uiRoot", root);
            scene.Start();

            Near(new Vector2(0f, 88f / 2436f), root.anchorMin);
            Near(new Vector2(1f, 2336f / 2436f), root.anchorMax);
            // One step later the new area is applied: min x is 132 / 1125, max x is (132 + 861) /
            // 1125 = 993 / 1125, and max y is (63 + 2373) / 2436 = 1.
            Screen.SetSafeArea(new Rect(132f, 63f, 861f, 2373f));
            TestScene.Step(1);
            Near(new Vector2(132f / 1125f, 63f / 2436f), root.anchorMin);
            Near(new Vector2(993f / 1125f, 1f), root.anchorMax);
        }

        [Fact]
        public void FullScreenBackground_TakesTheTopmostCanvasPlaceUnderItsOwnParent()
        {
            var scene = TestScene.Create();
            var canvas = scene.Root("Canvas");
            canvas.AddComponent<RectTransform>().position = new Vector3(512f, 384f, 0f);
            canvas.AddComponent<Canvas>();
            var panel = Child(canvas, "Panel");
            panel.AddComponent<Canvas>();
            panel.AddComponent<RectTransform>().localPosition = new Vector3(0f, 50f, 0f);
            Child(panel, "Header");
            var background = Child(panel, "Background");
            background.AddComponent<RectTransform>();
            background.AddComponent<FullScreenBackground>();
            Child(panel, "Footer");
            scene.Start();

            // The background keeps its parent and its sibling index 1, between Header and Footer.
            // Its world position, however, is the root canvas's (512, 384), without the panel's 50
            // offset.
            Assert.Same(panel.transform, background.transform.parent);
            Assert.Equal(1, background.transform.GetSiblingIndex());
            Assert.Equal(new Vector3(512f, 384f, 0f), background.transform.position);
        }

        /// <summary>The 2D physics' part (none in the stand-ins): it sends the trigger messages.</summary>
        [Fact]
        public void CollisionUI_ReportsTriggerEnterAndExit()
        {
            var scene = TestScene.Create();
            var trigger = Child(scene.Ui, "CraftTrigger").AddComponent<CollisionUI>();
            var cloth = Child(scene.Ui, "Cloth").AddComponent<Collider2D>();
            scene.Start();
            var seen = new List<GameObject>();
            trigger.CollisionEnter += seen.Add;
            trigger.CollisionExit += seen.Add;

            // SendMessage calls the trigger's 2D handlers directly. Each handler raises its event
            // with the other collider's GameObject, so the cloth is seen twice, once on enter and
            // once on exit.
            trigger.gameObject.SendMessage("OnTriggerEnter2D", cloth);
            trigger.gameObject.SendMessage("OnTriggerExit2D", cloth);

            Assert.Equal(new[] { cloth.gameObject, cloth.gameObject }, seen);
        }

        [Fact]
        public void VisualEffects_ScrollTheirMaterialsAndSetTheQueue()
        {
            var scene = TestScene.Create();
            var fx = scene.Root("FX");
            var water = Child(fx, "Water");
            var waterRenderer = water.AddComponent<MeshRenderer>();
            water.AddComponent<BaseTextureAnimator>().OffsetSpeed = new Vector2(0.5f, 0.25f);
            var order = water.AddComponent<RenderOrder>();
            order.IndexShift = 3;
            var floor = Child(fx, "Floor");
            var floorRenderer = floor.AddComponent<MeshRenderer>();
            floor.AddComponent<UVScrollElectricFloor>();
            var sky = Child(fx, "Sky");
            var image = sky.AddComponent<Image>();
            sky.AddComponent<UIScroll>();
            scene.Start();
            TestScene.Step(100);

            // The water's offset is OffsetSpeed multiplied by the elapsed time, and the queue of
            // 2003 reflects the IndexShift of 3.
            Near(new Vector2(0.5f, 0.25f) * Time.time, waterRenderer.material.mainTextureOffset);
            Assert.Equal(2003, waterRenderer.material.renderQueue);
            // The floor's timer (0.25 a second) is a frame behind; offsets wrap past 1.
            var timer = 0.25f * (Time.time - Time.deltaTime);
            Assert.Equal(0.5f * timer % 1f, floorRenderer.material.GetFloat("_Offset_uv_X"), 3);
            Assert.Equal(0.3f * timer % 1f, floorRenderer.material.GetFloat("_Offset_uv_Y"), 3);
            // 0.01 a physics step, 101 steps.
            Assert.Equal(1.01f * 0.1f, image.material.GetFloat("_OffsetX"), 3);
            Assert.Equal(1.01f * 0.23f % 1f, image.material.GetFloat("_OffsetY"), 3);
            // Deactivating the sky sets _OffsetY back to zero.
            sky.SetActive(false);
            Assert.Equal(0f, image.material.GetFloat("_OffsetY"));
        }

        /// <summary>4x4 cells, row by row: node value x scale + index offset, rounded.</summary>
        [Fact]
        public void UVAnimation_ShowsTheCellOfItsNodesValue()
        {
            var scene = TestScene.Create();
            var dial = scene.Root("Dial");
            var dialRenderer = dial.AddComponent<MeshRenderer>();
            var animation = dial.AddComponent<UVAnimation>();
            var node = Child(dial, "Node").transform;
            ExampleScene.Set(animation, "_animatedNode", node);
            ExampleScene.Set(animation, "_indexOffset", 5);
            var gauge = scene.Root("Gauge");
            var gaugeRenderer = gauge.AddComponent<MeshRenderer>();
            var multi = gauge.AddComponent<UVAnimationMulti>();
            var needle = Child(gauge, "Needle").transform;
            ExampleScene.Set(multi, "_animatedNode", needle);
            ExampleScene.Set(multi, "_posXScale", 0.1f);
            ExampleScene.Set(multi, "_attribute", UVAnimationMulti.AnimatedAttribute.RotateZ);
            node.localPosition = new Vector3(0.013f, 0f, 0f);
            needle.localRotation = Quaternion.Euler(0f, 0f, 90f);
            scene.Start();

            // A 4x4 sheet gives each cell a quarter of the texture. The gauge reads Z at 90
            // degrees times 0.1 = 9, which is row 2, column 1, giving an offset of (0.25, 0.5).
            Near(new Vector2(0.25f, 0.25f), dialRenderer.material.mainTextureScale);
            Near(new Vector2(0f, 0.25f), dialRenderer.material.mainTextureOffset);
            Near(new Vector2(0.25f, 0.5f), gaugeRenderer.material.mainTextureOffset);
            // Moving the node and stepping once changes the dial's cell, so the node's value is
            // read every frame.
            node.localPosition = new Vector3(0.033f, 0f, 0f);
            TestScene.Step(1);
            Near(new Vector2(0.5f, 0f), dialRenderer.material.mainTextureOffset);
        }

        [Fact]
        public void VisibleCollider_DrawsItsBoxInTheCollidersAxes()
        {
            var scene = TestScene.Create();
            var crate = scene.Root("Crate");
            crate.transform.position = new Vector3(1f, 2f, 3f);
            crate.transform.localScale = new Vector3(2f, 1f, 1f);
            crate.transform.rotation = Quaternion.Euler(0f, 45f, 0f);
            var box = crate.AddComponent<BoxCollider>();
            box.center = new Vector3(0f, 0.5f, 0f);
            box.size = new Vector3(1f, 1f, 2f);
            crate.AddComponent<VisibleCollider>();
            scene.Start();

            crate.SendMessage("OnDrawGizmos");

            // The box in the crate's axes: its centre and turn in the matrix, its scaled size.
            var call = Assert.Single(Gizmos.Calls);
            Assert.Equal(Color.green, call.Color);
            Assert.Equal(Matrix4x4.TRS(new Vector3(1f, 2.5f, 3f), crate.transform.rotation, Vector3.one), call.Matrix);
            Assert.Equal(Vector3.zero, call.Center);
            Assert.True(call.Size == new Vector3(2f, 1f, 2f)); // Unity's approximate ==
        }

        [Fact]
        public void Timers_TurnTheirObjectsOffAfterTheirDelays()
        {
            var scene = TestScene.Create();
            var sign = scene.Root("Sign");
            var disable = sign.AddComponent<DisableGameObject>();
            ExampleScene.Set(disable, "_disableDelay", 0.5f);
            var toast = scene.Root("Toast");
            toast.AddComponent<TimeoutDisable>().Time = 2;
            scene.Start();

            disable.Disable();
            TestScene.Step(4);
            // The 0.5 s delay has not passed after four steps but has passed after six.
            Assert.True(sign.activeSelf);
            TestScene.Step(2);
            Assert.False(sign.activeSelf);
            TestScene.Step(14);
            // Time = 2 switches the toast off within 20 steps. When it is enabled again the count
            // starts over: it is still on 15 steps later and off by 21.
            Assert.False(toast.activeSelf);
            toast.SetActive(true);
            TestScene.Step(15);
            Assert.True(toast.activeSelf);
            TestScene.Step(6);
            Assert.False(toast.activeSelf);
        }

        [Fact]
        public void EnabligObject_HidesItsChildrenWhileItsBoxMeetsTheCamerasBox()
        {
            var scene = TestScene.Create();
            Child(scene.Camera.gameObject, "Near").AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 2f);
            var tower = scene.Root("Tower");
            tower.transform.position = new Vector3(0f, 5f, 8.5f);
            tower.AddComponent<BoxCollider>();
            tower.AddComponent<EnabligObject>();
            var roof = Child(tower, "Roof");
            scene.Start();

            // At z 8.5 the roof starts hidden. Moved to z 7 and stepped once, it is shown, so the
            // check runs every frame.
            Assert.False(roof.activeSelf);
            tower.transform.position = new Vector3(0f, 5f, 7f);
            TestScene.Step(1);
            Assert.True(roof.activeSelf);
        }

        [Fact]
        public void EngineSound_PlaysAndStopsItsSound()
        {
            var scene = TestScene.Create();
            var car = scene.Root("Car");
            var engine = car.AddComponent<EngineSound>();
            ExampleScene.Set(engine, "_sound", Sound.Engine);
            scene.Start();

            // Play leaves an AudioSource on the car that is playing the Engine clip, and Stop
            // stops that same source.
            engine.Play();
            var source = car.GetComponent<AudioSource>();
            Assert.True(source.isPlaying);
            Assert.Equal("Engine", source.clip.name);
            engine.Stop();
            Assert.False(source.isPlaying);
        }
    }
}
