/*
 * Builds the character panel from ObjectIndexer.PanelState.Characters, a shared map from character
 * name to the scene the character is in. The map is seeded from original scenes on first use, and
 * in the AR scene it is cleared and reseeded from AR info on every Init. Init walks the names in
 * order, assigns sort indices and fills the panel with three kinds of characters: those outside
 * the current scene and unattached, those flagged IsAddPanel, and clones of "team" characters
 * whose purchase is not available. TryToTransmitMovableObjectFromGame moves a character back from
 * the game into the panel. It detaches the character from its slot, records the panel scene in the
 * map and raises the scene-changed notification.
 */
using DRARITEC.Bears3;
using DRARITEC.Config;
using DRARITEC.Manipulation;
using DRARITEC.Manipulation.Controllers;
using DRARITEC.Manipulation.Drop;
using DRARITEC.UILibrary;
using QuabeVia.Manipulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityDI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


namespace DRARITEC.UI
{
    /// <summary>
    /// Character panel controller.
    /// </summary>
    public class CharacterPanel : PanelScroll
    {
        /// <summary>
        /// Init uses this order only when it is non-null and _tempOrderScene equals the current
        /// scene; both are readonly and initialised to null, so Init uses the map's key order.
        /// </summary>
        private static readonly List<string> _tempOrder = null;
        private static readonly string _tempOrderScene = null;

        #region MonoBehaviour

        /// <summary>
        /// Initialization.
        /// </summary>
        public override void Init()
        {
            // An empty map means no character has been recorded yet, so every character starts in
            // its original scene.
            bool initFirst = ObjectIndexer.PanelState.Characters.Count == 0;

            IEnumerable<string> currentOrder = null;
            var isArScene = SceneController.CurrentScene == Scenes.LOC_ARKIT.ToString();
            if (initFirst || isArScene)
            {
                // In the AR scene the map is rebuilt from CharsARInfo each time, so AR character
                // names replace the regular ones as keys.
                if (isArScene)
                    ObjectIndexer.PanelState.Characters.Clear();
                ObjectInfo[] characters = isArScene ? ObjectIndexer.CharsARInfo : ObjectIndexer.CharsInfo;
                foreach (ObjectInfo character in characters)
                {
                    ObjectIndexer.PanelState.Characters.Add(character.Name, character.OriginalScene);
                }
            }
            else
            {
                if (_tempOrder != null && _tempOrderScene == SceneController.CurrentScene)
                    currentOrder = _tempOrder;
            }
            if (currentOrder == null)
                currentOrder = ObjectIndexer.PanelState.Characters.Keys;

            List<MovableObject> movableObjects = new List<MovableObject>();
            int sort = 0;

            foreach (string charName in currentOrder)
            {
                // First throws if GetAllChar holds no non-null object with exactly this name.
                var mo = (CharacterMovableObject)ObjectIndexer.GetAllChar.First(mo_ => mo_ != null && mo_.name == charName);

                if (isArScene)
                {
                    // The regular counterpart is the name with "AR_" removed (for example
                    // "AR_Bear" becomes "Bear"). Its IsDisable and IsHidePanel flags are copied
                    // onto the AR object before the regular object is destroyed.
                    var nonArCharacter = (CharacterMovableObject)ObjectIndexer.AllCharacters.First(mo2 => mo2 != null && mo2.name == charName.Replace("AR_", String.Empty));
                    mo.IsDisable = nonArCharacter.IsDisable;
                    mo.IsHidePanel = nonArCharacter.IsHidePanel;
                    Destroy(nonArCharacter.gameObject);
                }

                // The sort index counts every name in currentOrder, including characters that are
                // not added, so indices follow the full order rather than panel positions.
                mo.SetSortIndex(sort++);
                bool outOfScene = ObjectIndexer.PanelState.Characters[charName] != SceneController.CurrentScene;
                if ((outOfScene && mo.IsAttached == false) || mo.IsAddPanel)
                {
                    movableObjects.Add(mo);
                }
                else
                {
                    // A character that is in this scene or attached still gets a panel entry when
                    // its purchase id contains "team" and the purchase is not available; the panel
                    // receives a clone and the original stays where it is.
                    string purcId = InAppManager.GetPurchaseIdendificator(mo.name);
                    if (!string.IsNullOrEmpty(purcId) && purcId.Contains("team"))
                    {
                        if (!InAppManager.IsPurchasableObjectAvailable(mo.name))
                        {
                            CharacterMovableObject mbObj = Instantiate(mo);
                            movableObjects.Add(mbObj);
                        }
                    }
                }
            }
            Fill(movableObjects);
        }
        #endregion
        #region Public Methods

        public override bool TryToTransmitMovableObjectFromGame(MovableObject movableObject, bool isOpenPanel = true)
        {
            // A non-character is refused; the panel is opened for it only when isOpenPanel is
            // true.
            if (!(movableObject is CharacterMovableObject))
            {
                if (isOpenPanel) OpenPanel(movableObject);
                return false;
            }

            // An attached character is first rejected by the slot detector above it and then moved
            // to y = -3000, out of view.
            if(movableObject.IsAttached)
            {
                SlotDropDetector sdp = movableObject.GetComponentInParent<SlotDropDetector>();
                
                sdp.Reject();
                movableObject.transform.position = new Vector3(0f, -3000f, 0f);
            }

            // The base transfer runs before the CharsInfo lookup, so a character missing from
            // CharsInfo is still transferred but the method returns false and the map is not
            // updated.
            base.TryToTransmitMovableObjectFromGame(movableObject, true);
            ObjectInfo info = ObjectIndexer.GetInfo(movableObject.name, ObjectIndexer.CharsInfo);
            if (info == null)
                return false;
            // Recording the panel scene keeps the character in the panel the next time Init runs,
            // because its stored scene no longer equals any game scene.
            ObjectIndexer.PanelState.Characters[movableObject.name] = Scenes.LOC_Panel.ToString();
            ObjectIndexer.PanelState.OnCharacterSceneChanged(movableObject.name);
            return true;
        }
        #endregion
    }
}
