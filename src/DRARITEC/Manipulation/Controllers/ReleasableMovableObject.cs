using DRARITEC.Spawn;
using UnityDI;

namespace DRARITEC.Manipulation.Controllers
{
    /// <summary>
    /// A prop whose extra copies may be taken away when a new copy needs room.
    /// </summary>
    public class ReleasableMovableObject : MovableObject, IReleasableMO
    {
        [Dependency]
        public MovableObjectSpawner Spawner { private get; set; }

        /// <summary>
        /// Not while the player drags it or a slot holds it.
        /// </summary>
        public bool CanBeReleased()
        {
            return !IsDragable && !IsAttached;
        }

        public void Release()
        {
            Spawner.Despawn(this);
        }
    }
}
