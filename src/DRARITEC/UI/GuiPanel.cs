/*
 * Shows and hides a Unity panel by toggling its GameObject, and raises show or hide requests
 * tagged with a panel ID for listeners.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DRARITEC.UI
{
	public class GuiPanel : MonoBehaviour, IGuiPanel
	{
		[SerializeField]
		private GuiPanelID _guiPanelId;
		[SerializeField]
		private GuiPanelActivatorDefinition[] _showButtons;


		/// <summary>
		/// No-op default handlers let these events be raised with no subscribers without throwing.
		/// </summary>
		public event Action<GuiPanelID> GuiPanelShowRequested = x => { };
		public event Action<GuiPanelID> GuiPanelHideRequested = x => { };

		public void Initialize(Transform uiRoot)
		{
		}


		public GuiPanelID GuiPanelId => _guiPanelId;

		public void Show() => gameObject.SetActive(true);

		public void Hide() => gameObject.SetActive(false);


		private void Start() { }

		private void OnShowButtonClick(GuiPanelID guiPanelId) => GuiPanelShowRequested(guiPanelId);

		/// <summary>
		/// Hide requests name this panel's own ID, while show requests carry the ID passed in.
		/// </summary>
		private void OnHideButtonClick() => GuiPanelHideRequested(_guiPanelId);


		private void OnDestroy()	{ }
	}
}
