using System.Collections.Generic;

namespace DRARITEC.State
{
    /// <summary>
    /// Where each character and cloth is (a scene name, or LOC_Panel in the panel), and the saved
    /// states of the objects in the panel.
    /// </summary>
    public class PanelState : SceneStateBase
    {
        public PanelState(int format) : base(format)
        {
            Characters = new Dictionary<string, string>();
            Clothes = new Dictionary<string, string>();
        }

        public Dictionary<string, string> Characters { get; private set; }

        public Dictionary<string, string> Clothes { get; private set; }

        /// <summary>
        /// The object's state kept from an earlier stay in the panel no longer applies.
        /// </summary>
        public void OnCharacterSceneChanged(string name)
        {
            GroupStates.RemoveAll(group => group.Name == name);
        }

        public void OnClothSceneChanged(string name)
        {
            GroupStates.RemoveAll(group => group.Name == name);
        }
    }
}
