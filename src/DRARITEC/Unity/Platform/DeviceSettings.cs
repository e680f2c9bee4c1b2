using System;
using UnityEngine;

namespace DRARITEC.Unity.Platform
{
	/// <summary>
	/// Options usually tweaked and persisted in build or by user.
	/// </summary>
	public class DeviceSettings
	{
		/// <summary>
		/// Enable anti aliasing.
		/// </summary>
		public bool EnableAntialiasing { get; set; }
		/// <summary>
		/// Type of shadows
		/// </summary>
		public ShadowsType ShadowsType { get; set; }
		/// <summary>
		/// Name of the quality profile to be used.
		/// </summary>
		public string QualityProfile { get; set; }
		/// <summary>
		/// Should be equal to something between 30 and 60.
		/// </summary>
		public int TargetFPS { get; set; }

		/// <summary>
		/// One setting per line, used by the startup log.
		/// </summary>
		public override string ToString()
		{
			return "Enable antialiasing: " + EnableAntialiasing + Environment.NewLine +
				"ShadowsType: " + ShadowsType + Environment.NewLine +
				"QualityProfile: " + QualityProfile + Environment.NewLine +
				"Target FPS: " + TargetFPS;
		}
	}
}
