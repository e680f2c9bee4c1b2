/*
 * Extension tests on ItemType flags: HasFlag needs all of flag's bits set, and HasAnyFlag needs at
 * least one.
 */
namespace DRARITEC.Config
{
  public static class ItemTypeHelper
  {
    /// <summary>
    /// A zero flag makes this true for any keys, while HasAnyFlag then returns false.
    /// </summary>
    public static bool HasFlag(this ItemType keys, ItemType flag)
    {
      return (keys & flag) == flag;
    }

    public static bool HasAnyFlag(this ItemType keys, ItemType flag)
    {
      return (keys & flag) != 0;
    }
  }
}
