using System;
using System.Collections.Generic;

namespace DRARITEC.State
{
    /// <summary>
    /// Saves and loads the game's scenes.
    /// </summary>
    public interface IStateSerializer
    {
        event Action Saving;

        bool IsClear { get; }

        bool IsSceneClear(string sceneName);

        void Init(List<string> allScenes);

        void Save(string currentScene);

        void Load(string currentScene);

        void Reset();
    }
}
