using System;
using System.Linq;
using DRARITEC.Audio;
using DRARITEC.Config;
using DRARITEC.Manipulation.Controllers;
using UnityDI;
using UnityDI.SceneObjectBinding;

namespace DRARITEC.Manipulation.Drop
{
    /// <summary>
    /// Changes the state of the item it sits on when another item is dropped on it, by the item's
    /// StateChanges keyed with the dropped item's name.
    /// </summary>
    public class InteractionDropDetector : SceneObject, IDropDetector
    {
        public event Action<InteractionDropDetector> OnStateChangedCallback;

        [Dependency]
        public IItemsConfig ItemsConfig { private get; set; }

        /// <summary>
        /// The item's current state; empty at first.
        /// </summary>
        public string CurrentState { get; private set; } = string.Empty;

        /// <summary>
        /// Applies the first change whose From is the current state; the dropped item still lands.
        /// </summary>
        public bool TryDrop(MovableObject movableObject)
        {
            var owner = GetComponentInParent<MovableObject>();
            if (!ItemsConfig.GetItemInfo(owner.name).StateChanges.TryGetValue(movableObject.name, out var changes))
            {
                return false;
            }

            var change = changes.FirstOrDefault(c => (c.From ?? string.Empty) == CurrentState);
            if (change == null)
            {
                return false;
            }

            CurrentState = change.To;
            change.Sound.Play(transform);
            OnStateChangedCallback?.Invoke(this);
            return false;
        }
    }
}
