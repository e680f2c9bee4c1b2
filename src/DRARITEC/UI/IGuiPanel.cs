using System;
using UnityEngine;

namespace DRARITEC.UI
{
	public interface IGuiPanel
	{
		GuiPanelID GuiPanelId { get; }
		event Action<GuiPanelID> GuiPanelShowRequested;
		event Action<GuiPanelID> GuiPanelHideRequested;
		void Initialize(Transform uiRoot);
		void Show();
		void Hide();
	}
}
