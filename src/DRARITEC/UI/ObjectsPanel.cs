using System.Collections.Generic;
using DRARITEC.Manipulation.Controllers;

namespace DRARITEC.UI
{
    /// <summary>
    /// The object that a panel icon stands for, with the controllers (slots, switches) in its
    /// children.
    /// </summary>
    public class ObjectsPanel
    {
        private readonly MovableObject _movableObject;

        public ObjectsPanel(MovableObject movableObject)
        {
            _movableObject = movableObject;
        }

        /// <summary>
        /// The object's controllers of type T, inactive ones included.
        /// </summary>
        public IEnumerable<T> GetIOControllerChildrens<T>()
        {
            return _movableObject.GetComponentsInChildren<T>(true);
        }
    }
}
