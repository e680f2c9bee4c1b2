using System;
using System.Linq;
using DRARITEC.Config;
using DRARITEC.Manipulation.Controllers;
using UnityDI;
using UnityDI.SceneObjectBinding;

namespace DRARITEC.Manipulation.Drop
{
    /// <summary>
    /// Crafts from a dropped item: names the first of the item's CraftItems and lets the item go
    /// back to where its drag started.
    /// </summary>
    public class CraftDropDetector : SceneObject, IDropDetector
    {
        public event Action<string> CraftItem;

        [Dependency]
        public IItemsConfig ItemsConfig { private get; set; }

        public bool TryDrop(MovableObject movableObject)
        {
            var craftItem = ItemsConfig.GetItemInfo(movableObject.name).CraftItems.FirstOrDefault();
            if (craftItem == null)
            {
                return false;
            }

            CraftItem?.Invoke(craftItem);
            return true;
        }
    }
}
