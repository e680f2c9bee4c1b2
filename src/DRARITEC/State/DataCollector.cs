using System.Collections.Generic;
using System.Linq;
using DRARITEC.Bears3;
using DRARITEC.Manipulation.Controllers;
using UnityEngine;

namespace DRARITEC.State
{
    /// <summary>
    /// Gathers what a save stores from the objects in the scene.
    /// </summary>
    public static class DataCollector
    {
        /// <summary>
        /// Every active movable object goes to the panel's groups when the panel state has it in
        /// LOC_Panel, is left out when it has it in another scene (it is only shown in the panel
        /// here), and goes to the scene's groups otherwise.
        /// </summary>
        public static void CollectMovableObjects(string currentScene, List<MovableObjectState> groupStates, PanelState panelState)
        {
            foreach (var movableObject in Object.FindObjectsOfType<MovableObject>())
            {
                var place = PlaceInPanelState(movableObject, panelState);
                if (place == Scenes.LOC_Panel.ToString())
                {
                    panelState.GroupStates.Add(Collect(movableObject));
                }
                else if (place == null || place == currentScene)
                {
                    groupStates.Add(Collect(movableObject));
                }
            }
        }

        /// <summary>
        /// The state of each serializable under "STATIC" by GUID, leaving out parts of movable
        /// objects, parts without a GUID and those whose State is null.
        /// </summary>
        public static void CollectStaticObjects(string currentScene, Dictionary<string, ObjectState> objectStates)
        {
            var staticRoot = GameObject.Find("STATIC");
            if (!staticRoot) return;
            foreach (var serializable in staticRoot.GetComponentsInChildren<IStateSerializable>())
            {
                if (((Component) serializable).GetComponentInParent<MovableObject>() != null) continue;
                if (serializable.UniqueId == null || string.IsNullOrEmpty(serializable.UniqueId.Guid)) continue;
                var state = serializable.State;
                if (state != null)
                {
                    objectStates[serializable.UniqueId.Guid] = state;
                }
            }
        }

        static string PlaceInPanelState(MovableObject movableObject, PanelState panelState)
        {
            if (panelState == null) return null;
            Dictionary<string, string> places = null;
            if (movableObject is CharacterMovableObject) places = panelState.Characters;
            if (movableObject is ClothMovableObject) places = panelState.Clothes;
            string place = null;
            if (places != null) places.TryGetValue(movableObject.name, out place);
            return place;
        }

        static MovableObjectState Collect(MovableObject movableObject)
        {
            var slot = movableObject.Slot;
            return new MovableObjectState
            {
                Name = movableObject.name,
                Guid = movableObject.UniqueId.Guid,
                Extra = movableObject.UniqueId.Extra,
                SlotGuid = slot != null && slot.UniqueId != null ? slot.UniqueId.Guid : null,
                Parts = movableObject.IterateStateSerializable()
                    .Select(part => new PartState
                    {
                        Guid = part.UniqueId != null ? part.UniqueId.Guid : null,
                        State = part.State
                    })
                    .ToList()
            };
        }
    }
}
