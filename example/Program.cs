using System;
using System.IO;
using DRARITEC.Bears3;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Unity's part: starts the stand-in server the game talks to, loads the example scene, runs
    /// frames and presses the banner button, then sends the game to the background (it saves).
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "example-playerprefs.json");
            StartServer();
            try
            {
                var scene = ExampleScene.Create(Scenes.LOC_Room.ToString()).Start();
                Run(60);
                scene.BannerController.ShowBanner();
                Run(60);
                Engine.Pause(true);
                Debug.Log("Saved: " + PlayerPrefs.GetString("State_" + Scenes.LOC_Room));
            }
            finally
            {
                StandInServer.Stop();
            }
        }

        /// <summary>
        /// Starts the stand-in server at the address the game's setting names.
        /// </summary>
        public static void StartServer()
        {
            var setting = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Config", "Server.json"));
            StandInServer.Start((string)JObject.Parse(setting)["BaseUrl"]);
        }

        private static void Run(int frames)
        {
            for (var i = 0; i < frames; i++)
            {
                Engine.Step(0.1f);
            }
        }
    }
}
