namespace DRARITEC.Manipulation.Controllers
{
    /// <summary>
    /// A prop of the AR scene, created there from the AR props info.
    /// </summary>
    public class ArMovableObject : MovableObject
    {
    }
}
