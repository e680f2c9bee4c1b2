/*
 * A serializable class with no members that Unity can store.
 */
using System;

namespace DRARITEC.UI
{
	[Serializable]
	public class GuiPanelActivatorDefinition
	{
	}
}
