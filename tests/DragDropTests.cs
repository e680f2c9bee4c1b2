using System.Collections.Generic;
using DRARITEC.Manipulation.Controllers;
using DRARITEC.Manipulation.Drop;
using DRARITEC.Manipulation.Surface;
using Example;
using QuabeVia;
using UnityDI.SceneObjectBinding;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Scene pieces and a finger's drag, shared by the drag, slot and touch tests.
    /// </summary>
    public static class Drags
    {
        public static GameObject Box(GameObject parent, string name, Vector3 center, Vector3 size, string tag = "Untagged", int layer = 0)
        {
            var go = ExampleScene.Child(parent, name);
            go.tag = tag;
            go.layer = layer;
            go.transform.position = center;
            go.AddComponent<BoxCollider>().size = size;
            return go;
        }

        public static SurfaceId Surface(ExampleScene scene, string name, Vector3 center, Vector3 size, string tag = "Untagged", int layer = 0)
        {
            return Box(scene.Static, name, center, size, tag, layer).AddComponent<SurfaceId>();
        }

        public static Vector2 Screen(ExampleScene scene, Vector3 world)
        {
            return scene.Camera.WorldToScreenPoint(world);
        }

        public static void Touch(Vector2 position, TouchPhase phase, int finger = 0, Vector2 delta = default)
        {
            Input.SetTouches(new Touch { fingerId = finger, position = position, deltaPosition = delta, phase = phase });
            TestScene.Step(1);
        }

        /// <summary>
        /// A finger presses the object, moves to the target point and lifts.
        /// </summary>
        public static void Drag(ExampleScene scene, MovableObject mo, Vector3 to)
        {
            var from = Screen(scene, mo.transform.position + Vector3.up * 0.5f);
            var target = Screen(scene, to);
            Touch(from, TouchPhase.Began);
            Touch(target, TouchPhase.Moved, 0, target - from);
            Touch(target, TouchPhase.Ended);
            Input.SetTouches();
            TestScene.Step(1);
        }
    }

    public class DragDropTests
    {
        private readonly ExampleScene _scene = TestScene.Create();
        private readonly List<string> _events = new List<string>();
        private SurfaceId _table, _pond;

        private void Start(bool wall = true)
        {
            _table = Surface("Table", new Vector3(3f, 0.5f, -2f), new Vector3(2f, 1f, 2f));
            _pond = Surface("Pond", new Vector3(-4f, 0.25f, -2f), new Vector3(2f, 0.5f, 2f), "Untagged", Layers.Water.LayerIndex);
            Surface("Stove", new Vector3(0f, 0.5f, -3f), new Vector3(1.5f, 1f, 1.5f), "CantBePlaced");
            Drags.Box(_scene.Static, "Wall", new Vector3(0f, 2f, -10f), new Vector3(20f, 4f, 0.2f), wall ? "Wall" : "Untagged");
            _scene.AddMovable<MovableObject>(_scene.Props, "PROP_Stone", new Vector3(-2f, 0f, 2f), "guid-stone");
            _scene.Start();
            Ball.OnPlacedCallback += mo => _events.Add("placed " + mo.name);
        }

        private SurfaceId Surface(string name, Vector3 center, Vector3 size, string tag = "Untagged", int layer = 0)
        {
            var surface = Drags.Surface(_scene, name, center, size, tag, layer);
            surface.PlaceEvent.AddListener(mo => _events.Add(name + " place " + mo.name));
            surface.RemoveEvent.AddListener(mo => _events.Add(name + " remove " + mo.name));
            return surface;
        }

        private static MovableObject Ball => GameObject.Find("PROP_Ball").GetComponent<MovableObject>();
        private static MovableObject Stone => GameObject.Find("PROP_Stone").GetComponent<MovableObject>();

        [Fact]
        public void DraggedObjectsLandOnTableAndInWater()
        {
            Start();

            Drags.Drag(_scene, Ball, new Vector3(3f, 1f, -2f));
            Assert.Equal(1.1f, Ball.transform.position.y, 3);
            Assert.InRange(Ball.transform.position.x, 2f, 4f);
            Assert.False(Ball.InWater);
            Assert.False(Ball.IsDragable);
            Assert.False(Ball.GetComponent<Rigidbody>().isKinematic);

            Drags.Drag(_scene, Stone, new Vector3(-4f, 0.5f, -2f));
            Drags.Drag(_scene, Ball, new Vector3(-4f, 0.5f, -2f));

            // The stone sinks to the floor under the water; the ball floats on it.
            Assert.Equal(0.1f, Stone.transform.position.y, 3);
            Assert.True(Stone.InWater);
            Assert.Equal(0.6f, Ball.transform.position.y, 3);
            Assert.InRange(Ball.transform.position.x, -5f, -3f);
            Assert.True(Ball.InWater);
            Assert.Equal(new[]
            {
                "Table place PROP_Ball", "placed PROP_Ball",
                "Table remove PROP_Ball", "Pond place PROP_Ball", "placed PROP_Ball"
            }, _events);
        }

        /// <summary>
        /// The stone may not rest on the stove: it goes on to the bench behind, not to the
        /// floor seen past the stove (a floor counts only as the first surface hit).
        /// </summary>
        [Fact]
        public void TagInCantBePlacedAtSendsItemOnToTheNextSurface()
        {
            Surface("Bench", new Vector3(0f, 0.5f, -5f), new Vector3(2f, 1f, 2f));
            Start();

            Drags.Drag(_scene, Stone, new Vector3(0f, 1f, -3f));

            Assert.Equal(1.1f, Stone.transform.position.y, 3);
            Assert.Equal(new[] { "Bench place PROP_Stone" }, _events);
        }

        /// <summary>
        /// A wall ends every direction that meets it, so nothing behind it is found and the object
        /// goes back; the same box untagged lets the floor behind it count.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DropPastTheWall(bool tagged)
        {
            Start(tagged);
            var start = Ball.transform.position;

            Drags.Drag(_scene, Ball, new Vector3(0f, 0f, -12f));

            if (tagged)
            {
                Assert.Equal(start, Ball.transform.position);
                Assert.Empty(_events);
            }
            else
            {
                Assert.Equal(0.1f, Ball.transform.position.y, 3);
                Assert.True(Ball.transform.position.z < -10f);
            }
        }

        /// <summary>
        /// Only the nearest water counts: a water volume inside the pond changes nothing for the
        /// stone that sinks through both.
        /// </summary>
        [Fact]
        public void NearestWaterIsTakenOnce()
        {
            Start();
            var finder = SceneObject.SceneContainer.Resolve<ISurfaceFinder>();
            var at = Drags.Screen(_scene, new Vector3(-4f, 0.5f, -2f));
            finder.FindSurfaceToDrop(Stone, at, out var shallow);
            Drags.Box(_scene.Static, "Deep", new Vector3(-4f, 0.125f, -2f), new Vector3(1.5f, 0.25f, 1.5f), "Untagged", Layers.Water.LayerIndex);

            var surface = finder.FindSurfaceToDrop(Stone, at, out var deep);

            Assert.Equal("Floor", surface.name);
            Assert.True(deep.InWater);
            Assert.Equal(shallow.WaterHitPoint, deep.WaterHitPoint);
            Assert.Equal(shallow.LandingPos, deep.LandingPos);
        }

        /// <summary>
        /// The key dropped on the bulb changes the bulb's state as its StateChanges say (the ball,
        /// not named there, changes nothing), with the change's sound.
        /// </summary>
        [Fact]
        public void ItemDroppedOnAnotherChangesItsState()
        {
            var bulb = _scene.AddMovable<MovableObject>(_scene.Props, "PROP_Bulb", new Vector3(-1f, 0f, -2f), "guid-bulb");
            ExampleScene.Set(bulb, "_interactionDrop", bulb.gameObject.AddComponent<InteractionDropDetector>());
            var key = _scene.AddMovable<MovableObject>(_scene.Props, "PROP_Key", new Vector3(1f, 0f, 2f), "guid-key");
            Start();
            var states = new List<string>();
            bulb.InteractionDrop.OnStateChangedCallback += drop => states.Add(drop.CurrentState);

            Drags.Drag(_scene, Ball, new Vector3(-1f, 0.5f, -2f));
            Drags.Drag(_scene, key, new Vector3(-1f, 0.5f, -2f));

            Assert.Equal(new[] { "Lit" }, states);
            Assert.Equal("Switch", bulb.GetComponent<AudioSource>().clip.name);
        }
    }
}
