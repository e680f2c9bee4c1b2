/*
 * An enum that declares no named members, so its default is zero.
 */
namespace DRARITEC.UI
{
	public enum GuiPanelID
	{
	}
}
