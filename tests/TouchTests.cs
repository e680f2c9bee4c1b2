/*
 * Exercises the example scene's touch handling. Each test builds a new scene through the field
 * initializer, then calls Start, which sets the scroll threshold, wakes the scene, finds the ball
 * and hat and projects three world points to screen positions. Touches are fed either with
 * Drags.Touch or with Input.SetTouches followed by TestScene.Step. The tests then check
 * IsDragable, TouchController.IsDragObject and the camera's position. Anything a test adds to the
 * scene, such as the UI button, must be added before Start.
 */
using DRARITEC.Manipulation.Controllers;
using Example;
using QuabeVia;
using QuabeVia.UserInput;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    public class TouchTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own scene on cleared
        /// PlayerPrefs.
        /// </summary>
        private readonly ExampleScene _scene = TestScene.Create();
        private MovableObject _ball, _hat;
        private Vector2 _onBall, _onHat, _onFloor;

        private void Start()
        {
            // The threshold must be set before the scene starts. The scrolling test relies on the
            // value 20: a 10 px move stays under it and a 30 px move passes it.
            ExampleScene.Set(_scene.TouchController, "_scrollThreshold", 20);
            _scene.Start();
            _ball = GameObject.Find("PROP_Ball").GetComponent<MovableObject>();
            _hat = GameObject.Find("CLO_Hat").GetComponent<MovableObject>();
            // Each world point is on the ball, on the hat, or on the floor away from both.
            _onBall = Drags.Screen(_scene, new Vector3(2f, 0.5f, 0f));
            _onHat = Drags.Screen(_scene, new Vector3(0f, 0.5f, 2f));
            _onFloor = Drags.Screen(_scene, new Vector3(4f, 0f, -6f));
        }

        /// <summary>
        /// The phase defaults to Moved, so only a finger that goes down needs to name its phase.
        /// </summary>
        private static Touch Finger(int id, Vector2 position, TouchPhase phase = TouchPhase.Moved)
        {
            return new Touch { fingerId = id, position = position, phase = phase };
        }

        [Fact]
        public void FingerOnObjectPressesItAndLiftingResets()
        {
            Start();

            Drags.Touch(_onBall, TouchPhase.Began);

            Assert.True(_ball.IsDragable);
            Assert.True(TouchController.IsDragObject);
            Assert.False(_hat.IsDragable);

            // No touches followed by one frame is how lifting the finger is simulated.
            Input.SetTouches();
            TestScene.Step(1);

            Assert.False(_ball.IsDragable);
            Assert.False(TouchController.IsDragObject);
        }

        /// <summary>
        /// One finger on the background scrolls the camera only once it is past the threshold from
        /// where it went down; after that no object under it takes the press.
        /// </summary>
        [Fact]
        public void BackgroundScrollsPastTheThreshold()
        {
            Start();
            var camera = _scene.Camera.transform;

            Drags.Touch(_onFloor, TouchPhase.Began);
            Drags.Touch(_onFloor + new Vector2(10f, 0f), TouchPhase.Moved, 0, new Vector2(10f, 0f));
            Assert.Equal(0f, camera.position.x, 3);

            // The camera moves only on deltas reported after the threshold is passed. At 0.01 per
            // pixel, the 20 px delta moves it to 0.2 and the later -5 px delta moves it back to
            // 0.15.
            Drags.Touch(_onFloor + new Vector2(30f, 0f), TouchPhase.Moved, 0, new Vector2(20f, 0f));
            Assert.Equal(0.2f, camera.position.x, 3);

            Drags.Touch(_onBall, TouchPhase.Moved, 0, new Vector2(-5f, 0f));
            Assert.False(_ball.IsDragable);
            Assert.Equal(0.15f, camera.position.x, 3);
        }

        /// <summary>
        /// A finger over the UI layer neither presses what lies behind it nor scrolls.
        /// </summary>
        [Fact]
        public void TouchOverUiIsIgnored()
        {
            // The button sits in front of the ball's line of sight, on the UI layer.
            Drags.Box(_scene.Ui, "Button", new Vector3(2f, 0.5f, 3f), new Vector3(3f, 3f, 0.1f), "Untagged", Layers.UI.LayerIndex);
            Start();
            var onButton = Drags.Screen(_scene, new Vector3(2f, 0.5f, 3f));

            Drags.Touch(onButton, TouchPhase.Began);
            // This move is 50 px, well past the threshold of 20, yet the camera must stay at 0.
            Drags.Touch(onButton + new Vector2(50f, 0f), TouchPhase.Moved, 0, new Vector2(50f, 0f));

            Assert.False(_ball.IsDragable);
            Assert.Equal(0f, _scene.Camera.transform.position.x, 3);
        }

        /// <summary>
        /// EndDrag lets go the object under the finger; a second finger on another object lets the
        /// first object go.
        /// </summary>
        [Fact]
        public void EndDragAndSecondObjectReleaseTheFirst()
        {
            Start();
            Drags.Touch(_onBall, TouchPhase.Began);
            // EndDrag is called while the finger is still down.
            _scene.TouchController.EndDrag();
            Assert.False(_ball.IsDragable);
            Input.SetTouches();
            TestScene.Step(1);

            Drags.Touch(_onBall, TouchPhase.Began);
            Assert.True(_ball.IsDragable);
            // The first finger stays still on the ball while a second finger goes down on the hat.
            // The ball is let go at height 0.1, and the hat is not pressed either.
            Input.SetTouches(Finger(0, _onBall, TouchPhase.Stationary), Finger(1, _onHat, TouchPhase.Began));
            TestScene.Step(1);

            Assert.False(_ball.IsDragable);
            Assert.Equal(0.1f, _ball.transform.position.y, 3);
            Assert.False(_hat.IsDragable);
        }

        [Fact]
        public void DisabledTouchPressesNothing()
        {
            Start();
            // EventSystem.current is captured before touch is disabled, so the assertion can read
            // the same object afterwards.
            var eventSystem = EventSystem.current;

            _scene.TouchController.EnableTouch(false);
            Drags.Touch(_onBall, TouchPhase.Began);
            Assert.False(_ball.IsDragable);
            Assert.False(eventSystem.enabled);

            Input.SetTouches();
            TestScene.Step(1);
            _scene.TouchController.EnableTouch(true);
            Drags.Touch(_onBall, TouchPhase.Began);
            Assert.True(_ball.IsDragable);
        }
    }
}
