// Stands in for UnityEngine.SceneManagement: the active scene's name; LoadScene destroys the roots not kept on load.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name)
        {
            this.name = name;
        }

        public string name { get; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene(Engine.SceneName);

        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
    }
}
