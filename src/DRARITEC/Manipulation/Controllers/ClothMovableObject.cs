namespace DRARITEC.Manipulation.Controllers
{
    /// <summary>
    /// A cloth: kept in the cloth panel and worn in a character's slots.
    /// </summary>
    public class ClothMovableObject : MovableObject
    {
    }
}
