/*
 * Empty config class, used as the value type of ItemInfo.Creations.
 */
namespace DRARITEC.Config
{
  public class Creation
  {
  }
}
