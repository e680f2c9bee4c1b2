using UnityEngine.SceneManagement;

namespace DRARITEC
{
    /// <summary>
    /// Tells which scene the game is in.
    /// </summary>
    public class SceneController
    {
        /// <summary>
        /// The active scene's name, as the Scenes enum names it.
        /// </summary>
        public string CurrentScene
        {
            get { return SceneManager.GetActiveScene().name; }
        }
    }
}
