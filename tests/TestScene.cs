using System.IO;
using Example;
using UnityEngine;
using Xunit;

// The Unity stand-in is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A test's scene, built the way the example builds it (so through the bootstrap), on a fresh
    /// PlayerPrefs file, with the stand-in server running.
    /// </summary>
    public static class TestScene
    {
        static TestScene()
        {
            PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "tests-playerprefs-" + System.Environment.ProcessId + ".json");
            Program.StartServer();
        }

        /// <summary>
        /// The scene's objects, not yet awake: add to them, then call Start().
        /// </summary>
        public static ExampleScene Create(string sceneName = "LOC_Room")
        {
            PlayerPrefs.DeleteAll();
            return ExampleScene.Create(sceneName);
        }

        public static void Step(int frames, float deltaTime = 0.1f)
        {
            for (var i = 0; i < frames; i++)
            {
                Engine.Step(deltaTime);
            }
        }
    }
}
