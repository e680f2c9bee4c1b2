using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DRARITEC;
using DRARITEC.Animation;
using DRARITEC.Common;
using DRARITEC.Manipulation.Controllers;
using DRARITEC.Manipulation.Surface;
using Example;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.iOS;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The AR plane at screen centre, and characters placed on it.
    /// </summary>
    public class ArPlaneTests
    {
        // Look-down tests work at x = 10, away from what the AR scene's load puts at the origin; each
        // hit-test ring point is 0.4 half-heights off centre, so a level plane h below is h * Slant away.
        private const float X = 10f;
        /// <summary>
        /// Worked through: 0.4 × tan 30° ≈ 0.2309, its square ≈ 0.0533, so Slant ≈ 1.0263; a level
        /// plane 5 below the camera then reads about 5.13 and one 4 below about 4.11.
        /// </summary>
        private static readonly float Slant = (float) System.Math.Sqrt(1 + System.Math.Pow(0.4 * System.Math.Tan(System.Math.PI / 6), 2));

        [Fact]
        public void TheStart_FocusesAndActivatesANewPlaneWhereArKitFoundTheFloor_AgainAfterADeactivation()
        {
            var scene = TestScene.Create("LOC_ARKIT");
            IPlaneManager planes = AddPlaneManager(scene, 5);
            // A 40 x 40 anchor at the origin: with no third argument, Anchor repeats the width for
            // the depth.
            Anchor(Vector3.zero, 40f);
            var selected = new List<ARPlane>();
            planes.ActivePlaneSelected += selected.Add;
            scene.Start();
            TestScene.Step(30);
            var camera = scene.Camera.transform;

            // The focus square is expected 3 along the camera's forward, with a rotation that
            // leaves the world forward axis unchanged.
            Assert.True(planes.GetFocusSquarePlace(out var pos, out var rot));
            Near(camera.position + camera.forward * 3f, pos);
            Near(Vector3.forward, rot * Vector3.forward);

            var detected = planes.DetectedPlane;
            // The floor's collider is no ARPlane: the hit tests found it, so a new plane is made.
            Assert.Null(detected.GameObject);
            Near(camera.position + camera.forward * detected.Distance, detected.Position);
            var plane = Assert.Single(selected);
            Assert.Same(plane, planes.ActivePlane);
            Assert.True(plane.gameObject.activeInHierarchy);
            Near(detected.Position, plane.transform.position);

            // Deactivating raises ActivePlaneSelected with null, so the list holds the first plane
            // and then null, and the detected plane is cleared at once.
            planes.DeactivatePlane();
            Assert.Equal(new[] {plane, null}, selected);
            Assert.Null(planes.DetectedPlane);
            // A single further frame must be enough for a fresh plane to be selected and announced
            // as the third entry.
            TestScene.Step(1);
            Assert.Equal(3, selected.Count);
            Assert.Same(planes.ActivePlane, selected[2]);
            Assert.False(plane); // the plane it replaces is gone
            Assert.Single(Object.FindObjectsOfType<ARPlane>());
        }

        [Theory]
        [InlineData(5, 5f)] // a table under one ring point, the floor under four: the floor's group
        [InlineData(2, 4.5f)] // one point on each: no group of two, so the mean of both
        public void HitTestDistances_TheLargestGroupWins_ElseTheMean(int hitPoints, float distance)
        {
            // Camera 5 above (X, 0, 0) looking down, with no ARPlane box; the anchors are added
            // after the start and read by the single UpdateFocus call below.
            var manager = LookDownScene(hitPoints, false, out _);
            // A floor anchor at height 0 near X and a small table anchor at height 1 beside it, so
            // a table hit lies 4 below the camera and a floor hit 5 below.
            Anchor(new Vector3(X - 0.6f, 0f, 0f), 2.8f, 4f);
            Anchor(new Vector3(X + 1f, 1f, 0f), 0.6f);

            manager.UpdateFocus();

            // With 5 points, the four floor hits form the largest group and give 5 × Slant ≈ 5.13;
            // with 2 points, one on each, the mean (4 + 5) / 2 = 4.5 gives ≈ 4.62.
            Assert.Equal(distance * Slant, manager.DetectedPlane.Distance, 3);
            // The position is that slanted distance down the camera's forward from y = 5, not the
            // vertical distance.
            Near(new Vector3(X, 5f - distance * Slant, 0f), manager.DetectedPlane.Position);
        }

        [Theory]
        [InlineData(0f, true)] // the plane's top, 4.6 from the near clip plane, is nearer than 5 * Slant
        [InlineData(1f, false)] // the hit tests, 4 * Slant, are nearer
        public void TheNearerOfRayAndHitTestIsActivated(float anchorHeight, bool rayWins)
        {
            // Here an ARPlane box spans heights 0 to 0.1 right under the camera, where the ray can
            // hit it.
            var manager = LookDownScene(5, true, out var existing);
            // A 10 x 10 anchor under the camera at height 0 or 1 for the hit tests.
            Anchor(new Vector3(X, anchorHeight, 0f), 10f);

            manager.UpdateFocus();
            var plane = manager.ActivatePlane();

            // Height 0: the hit tests read 5 × Slant ≈ 5.13, more than the ray's 4.6, so 4.6 is
            // kept; height 1: 4 × Slant ≈ 4.11 is nearer and is kept.
            Assert.Equal(rayWins ? 4.6f : (5f - anchorHeight) * Slant, manager.DetectedPlane.Distance, 3);
            // The existing box is activated only when the ray wins; otherwise another plane is
            // returned.
            Assert.Equal(rayWins, plane == existing);
        }

        [Fact]
        public void PlaneFromAnchor_TakesItsPoseAndSizesItsMesh()
        {
            Engine.Reset();
            var plane = new GameObject("Plane");
            var mesh = ExampleScene.Child(plane, "Mesh");
            mesh.AddComponent<MeshFilter>();
            // A pose at (1, 2, 3) turned 90 degrees about y, which maps forward onto right.
            var pose = Matrix4x4.TRS(new Vector3(1f, 2f, 3f), Quaternion.Euler(0f, 90f, 0f), Vector3.one);

            ARUtils.UpdatePlaneWithAnchorTransform(plane, new ARPlaneAnchor
                {transform = pose, center = new Vector3(0.5f, 0f, 0.25f), extent = new Vector3(2f, 0f, 4f)});

            Near(new Vector3(1f, 2f, 3f), plane.transform.position);
            Near(Vector3.right, plane.transform.forward);
            // The mesh's scale is a tenth of the extent, (2, 0, 4) to (0.2, 0, 0.4), and its local
            // position is the anchor's center with z negated, (0.5, 0, 0.25) to (0.5, 0, -0.25).
            Near(new Vector3(0.2f, 0f, 0.4f), mesh.transform.localScale);
            Near(new Vector3(0.5f, 0f, -0.25f), mesh.transform.localPosition);
        }

        [Fact]
        public void CharacterOnPlane_ChangesBodyStateEverySecond_UntilReleased()
        {
            var scene = TestScene.Create("LOC_ARKIT");
            // The surface offers only Sit and Wave; its SurfaceAnimationController sits on the
            // same object as the SurfaceId.
            var surface = AddPlane(scene).GetComponent<SurfaceId>();
            surface.gameObject.AddComponent<SurfaceAnimationController>().states = new[] {CharacterBodyState.Sit, CharacterBodyState.Wave};
            var bear = AddArBear(scene);
            var animator = bear.gameObject.AddComponent<Animator>();
            // The controller's private _animator is pointed at the test's Animator so that
            // BodyState can be read back.
            ExampleScene.Set(bear.gameObject.AddComponent<CharacterAnimationController>(), "_animator", animator);
            scene.Start();

            surface.OnObjectPlace(bear);
            var seen = new HashSet<int>();
            // Thirty samples, 10 steps apart, must between them show both states and nothing else;
            // their order is not checked.
            for (var i = 0; i < 30; i++)
            {
                seen.Add(animator.GetInteger("BodyState"));
                TestScene.Step(10);
            }
            Assert.Equal(new HashSet<int> {(int) CharacterBodyState.Sit, (int) CharacterBodyState.Wave}, seen);

            surface.OnObjectRemove(bear);
            // After the release, -1 is written by hand and must survive 30 more steps, showing
            // that nothing changes the state any more.
            animator.SetInteger("BodyState", -1);
            TestScene.Step(30);
            Assert.Equal(-1, animator.GetInteger("BodyState"));
            surface.OnObjectPlace(bear); // placed again after its release: a new changer
            Assert.NotEqual(-1, animator.GetInteger("BodyState"));
        }

        [Fact]
        public void Thought_AsksForAnotherCharacter_AndCompletesWhenItIsPlaced()
        {
            var scene = ThoughtsScene(out var planes, out var thoughts, out var arBear);
            var plane = planes.ActivePlane;

            // Dropping the bear 1 to the right of the plane's centre starts a thought; the bubble
            // container is the first child of the Thoughts object.
            Drags.Drag(scene, arBear, plane.transform.position + new Vector3(1f, 0.1f, 0.5f));
            Assert.True(thoughts.transform.GetChild(0).gameObject.activeSelf);
            var sprite = thoughts.GetComponentInChildren<Image>(true).sprite;
            // Each character has its own sprite, so the sprite in the bubble matches exactly one
            // character, which must not be the bear.
            var desired = Object.FindObjectsOfType<CharacterMovableObject>().Single(c => c.SpriteForPanel == sprite);
            Assert.NotEqual(arBear.name, desired.name);
            TestScene.Step(1);
            // After one frame the bubble sits at the screen point of the bear's top: its position
            // with y raised to the top of its collision bounds.
            var top = arBear.transform.position;
            top.y = arBear.Collision.GetBounds().max.y;
            Near(scene.Camera.WorldToScreenPoint(top), thoughts.transform.position);

            // The ball is not the wanted character, so the thought stays.
            Drags.Drag(scene, scene.Props.transform.Find("PROP_Ball").GetComponent<MovableObject>(), plane.transform.position + new Vector3(-1f, 0.1f, 0.5f));
            Assert.True(thoughts);
            Drags.Drag(scene, desired, plane.transform.position + new Vector3(0f, 0.1f, 1.5f));
            // Assert.False on a Unity object passes once it has been destroyed, so placing the
            // wanted character destroys the ShowThoughts component.
            Assert.False(thoughts);
            AssertDone(planes, plane);
        }

        [Fact]
        public void Thought_CompletesOnItsTimeout()
        {
            var scene = ThoughtsScene(out var planes, out var thoughts, out var arBear);
            Drags.Drag(scene, arBear, planes.ActivePlane.transform.position + new Vector3(1f, 0.1f, 0.5f));

            // With _timeoutToHide set to 5 in ThoughtsScene, the component still exists after 47
            // steps and is gone by step 50.
            TestScene.Step(47);
            Assert.True(thoughts);
            TestScene.Step(3);
            Assert.False(thoughts);
            AssertDone(planes, planes.ActivePlane);
        }

        [Fact]
        public void Thought_WithNoOtherCharacterToAskFor_IsDone()
        {
            var scene = ThoughtsScene(out var planes, out var thoughts, out var arBear);
            // With every other character inactive there is no one to ask for, so the drop ends the
            // thought at once.
            foreach (var other in Object.FindObjectsOfType<CharacterMovableObject>().Where(c => c != arBear))
            {
                other.gameObject.SetActive(false);
            }

            Drags.Drag(scene, arBear, planes.ActivePlane.transform.position + new Vector3(1f, 0.1f, 0.5f));
            Assert.False(thoughts);
            AssertDone(planes, planes.ActivePlane);
        }

        // An AR scene whose start has made the floor that ARKit found the active plane; every
        // character (also those the load spawns from prefabs) gets its own panel sprite.
        private static ExampleScene ThoughtsScene(out PlaneManager planes, out ShowThoughts thoughts, out CharacterMovableObject arBear)
        {
            var scene = TestScene.Create("LOC_ARKIT");
            scene.Static.transform.Find("Floor").gameObject.SetActive(false); // the room's floor: here ARKit's plane is the ground
            planes = AddPlaneManager(scene, 5);
            Anchor(Vector3.zero, 40f);
            thoughts = scene.Root("Thoughts").AddComponent<ShowThoughts>();
            var container = ExampleScene.Child(thoughts.gameObject, "Bubble");
            container.SetActive(false);
            // The private fields get the bubble, the Image that shows the wanted character's
            // sprite, and a timeout of 5.
            ExampleScene.Set(thoughts, "_container", container);
            ExampleScene.Set(thoughts, "_desiredCharImage", ExampleScene.Child(container, "Image").AddComponent<Image>());
            ExampleScene.Set(thoughts, "_timeoutToHide", 5);
            arBear = AddArBear(scene);
            // Prefab and placed characters alike get a new sprite of their own, so the Single
            // lookup by sprite in the tests finds one match.
            foreach (var character in scene.Prefabs.GetComponentsInChildren<CharacterMovableObject>(true)
                         .Concat(scene.Characters.GetComponentsInChildren<CharacterMovableObject>(true)))
            {
                ExampleScene.Set(character, "_spriteForPanel", Sprite.Create(new Texture2D(), new Rect(0f, 0f, 2f, 2f), Vector2.zero));
            }
            scene.Start();
            // One frame after the start the floor anchor must already have become the active
            // plane, so a broken setup fails here rather than inside a test.
            TestScene.Step(1);
            Assert.NotNull(planes.ActivePlane);
            return scene;
        }

        // The bubble has left both the plane manager and the plane.
        private static void AssertDone(PlaneManager planes, ARPlane plane)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            // Reflection reads the events' backing fields; null means no handler is still
            // subscribed to either event.
            Assert.Null(typeof(PlaneManager).GetField("ActivePlaneSelected", flags).GetValue(planes));
            Assert.Null(typeof(ARPlane).GetField("OnPlaceEvent", flags).GetValue(plane));
        }

        private static PlaneManager AddPlaneManager(ExampleScene scene, int hitPoints)
        {
            var manager = scene.Root("AR").AddComponent<PlaneManager>();
            // The plane built by AddPlane, moved under scene.Prefabs, becomes the manager's
            // prefab: an ARPlane with a 4 x 0.1 x 4 box and a SurfaceId.
            var prefab = AddPlane(scene).gameObject;
            prefab.transform.SetParent(scene.Prefabs.transform);
            ExampleScene.Set(manager, "_planePrefab", prefab);
            ExampleScene.Set(manager, "_debugMarker", ExampleScene.Child(manager.gameObject, "Marker"));
            ExampleScene.Set(manager, "_hitPointCount", hitPoints);
            // The bootstrap is given the manager too, through its own private field.
            ExampleScene.Set(scene.Bootstrap, "_planeManager", manager);
            return manager;
        }

        // A started AR scene whose camera looks straight down from 5 above (X, 0, 0), where a found
        // plane (a 4 x 0.1 x 4 box) may lie.
        private static PlaneManager LookDownScene(int hitPoints, bool withPlane, out ARPlane plane)
        {
            var scene = TestScene.Create("LOC_ARKIT");
            var manager = AddPlaneManager(scene, hitPoints);
            scene.Camera.transform.position = new Vector3(X, 5f, 0f);
            // Euler(90, 0, 0) turns the camera's forward from +z to straight down, −y.
            scene.Camera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            // The box is only made when asked for; placed at height 0, its top is at 0.1.
            plane = withPlane ? AddPlane(scene) : null;
            if (withPlane)
            {
                plane.transform.position = new Vector3(X, 0f, 0f);
            }
            scene.Start();
            return manager;
        }

        private static ARPlane AddPlane(ExampleScene scene)
        {
            var go = scene.Root("ARPlane");
            var box = go.AddComponent<BoxCollider>();
            // With this center and size the box spans 0 to 0.1 above the object's origin and 4
            // across on x and z.
            box.center = new Vector3(0f, 0.05f, 0f);
            box.size = new Vector3(4f, 0.1f, 4f);
            go.AddComponent<SurfaceId>();
            return go.AddComponent<ARPlane>();
        }

        private static CharacterMovableObject AddArBear(ExampleScene scene)
        {
            // The bear starts 0.1 up, level with the top of an AddPlane box at the origin.
            return scene.AddMovable<CharacterMovableObject>(scene.Characters, "CHA_AR_Bear", new Vector3(0f, 0.1f, 0f), "guid-ar-bear");
        }

        private static void Anchor(Vector3 position, float sizeX, float sizeZ = 0f)
        {
            // A sizeZ of 0 or less reuses sizeX, so one size argument gives a square anchor.
            UnityARSessionNativeInterface.AddPlane(new ARPlaneAnchor
            {
                transform = Matrix4x4.TRS(position, Quaternion.identity, Vector3.one),
                extent = new Vector3(sizeX, 0f, sizeZ > 0f ? sizeZ : sizeX)
            });
        }

        private static void Near(Vector3 expected, Vector3 actual)
        {
            // The tolerance applies to the length of the difference, and the message prints both
            // vectors at one decimal through Vector3.ToString.
            Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");
        }
    }
}
