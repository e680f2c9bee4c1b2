/*
 * A marker interface that declares no members for implementers to provide.
 */
namespace DRARITEC.UI
{
	public interface IGuiPanel
	{
	}
}
