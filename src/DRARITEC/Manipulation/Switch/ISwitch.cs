/*
 * The one action that SwitchOnTap calls on its object's component at each tap.
 */
namespace DRARITEC.Manipulation.Switch
{
    public interface ISwitch
    {
        void Switch();
    }
}
