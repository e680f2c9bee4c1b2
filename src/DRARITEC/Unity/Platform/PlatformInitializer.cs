/*
 * Logs build, device and system information when its GameObject wakes, then applies the chosen
 * device settings to Unity. The first access to Device.Instance here runs Device's static
 * constructor if nothing touched it earlier. In that case detection and the device database load
 * happen inside this Awake.
 */
using System;
using System.Linq;
using System.Text;
using DRARITEC.BuildUtils;
using UnityEngine;

namespace DRARITEC.Unity.Platform {
	public class PlatformInitializer : MonoBehaviour {
		/// <summary>
		/// The three dumps only write log entries; ApplyDeviceSettings is the one step that changes
		/// engine state, setting the quality level and frame rate.
		/// </summary>
		public void Awake()
		{
			DumpBuildInfo();
			DumpDeviceInfo();
			DumpSystemInfo();
			ApplyDeviceSettings();
		}

		private void ApplyDeviceSettings()
		{
			var settings = Device.Instance.Settings;
			Debug.Log("Device settings: " + settings);

			// Maps the profile name to its index in QualitySettings.names; IndexOf gives -1 when
			// the name is not among them, and that value is passed on unchanged.
			var qualityLevel = Array.IndexOf(QualitySettings.names, settings.QualityProfile);
			Debug.Log("Quality level: " + qualityLevel);
			QualitySettings.SetQualityLevel(qualityLevel);
			// TargetFPS is 60 from detection unless a device database row set another value.
			Application.targetFrameRate = settings.TargetFPS;
		}

		private static void DumpBuildInfo()
		{
			// One log entry holding the string from BuildInfo.AsString(true).
			Debug.Log("Build information:\n" + BuildInfo.AsString(true));
		}

		private void DumpDeviceInfo()
		{
			// Collected into one StringBuilder so the device summary appears as a single log
			// entry; the resolution line ends with an explicit newline because AppendFormat adds
			// none.
			var sb = new StringBuilder();
			sb.AppendLine("Device information:");
			sb.AppendLine("ModelName = " + Device.Instance.ModelName);
			sb.AppendLine("OS = " + Device.Instance.OS);
			sb.AppendFormat("ScreenResolution = {0}x{1}, {2} dpi\n", Screen.width, Screen.height, Screen.dpi);
			sb.AppendLine("EnableAntialiasing = " + Device.Instance.Settings.EnableAntialiasing);
			sb.AppendLine("ShadowsType = " + Device.Instance.Settings.ShadowsType);
			sb.AppendLine("QualityProfile = " + Device.Instance.Settings.QualityProfile);
			sb.AppendLine("Target FPS = " + Device.Instance.Settings.TargetFPS);
			Debug.Log(sb);
		}

		private static void DumpSystemInfo()
		{
			// System details are split across two log entries: hardware and graphics identifiers
			// first, then capability flags and memory.
			var sb = new StringBuilder();
			sb.AppendLine("System information:");
			sb.AppendLine("deviceModel = " + SystemInfo.deviceModel);
			sb.AppendLine("deviceName = " + SystemInfo.deviceName);
			sb.AppendLine("deviceType = " + SystemInfo.deviceType);
			sb.AppendLine("graphicsDeviceID = " + SystemInfo.graphicsDeviceID);
			sb.AppendLine("graphicsDeviceName = " + SystemInfo.graphicsDeviceName);
			sb.AppendLine("graphicsDeviceVendor = " + SystemInfo.graphicsDeviceVendor);
			sb.AppendLine("graphicsDeviceVendorID = " + SystemInfo.graphicsDeviceVendorID);
			sb.AppendLine("graphicsDeviceVersion = " + SystemInfo.graphicsDeviceVersion);
			sb.AppendLine("graphicsDeviceVersion = " + SystemInfo.graphicsDeviceVersion);
			sb.AppendLine("graphicsPixelFillrate = " + SystemInfo.graphicsPixelFillrate);
			sb.AppendLine("graphicsShaderLevel = " + SystemInfo.graphicsShaderLevel);
			sb.AppendLine("maxTextureSize = " + SystemInfo.maxTextureSize);
			sb.AppendLine("npotSupport = " + SystemInfo.npotSupport);
			sb.AppendLine("operatingSystem = " + SystemInfo.operatingSystem);
			sb.AppendLine("processorCount = " + SystemInfo.processorCount);
			sb.AppendLine("processorType = " + SystemInfo.processorType);
			Debug.Log(sb);

			sb = new StringBuilder();
			sb.AppendLine("supportedRenderTargetCount = " + SystemInfo.supportedRenderTargetCount);
			sb.AppendLine("supports3DTextures = " + SystemInfo.supports3DTextures);
			sb.AppendLine("supportsAccelerometer = " + SystemInfo.supportsAccelerometer);
			sb.AppendLine("supportsComputeShaders = " + SystemInfo.supportsComputeShaders);
			sb.AppendLine("supportsGyroscope = " + SystemInfo.supportsGyroscope);
			sb.AppendLine("supportsImageEffects = " + SystemInfo.supportsImageEffects);
			sb.AppendLine("supportsInstancing = " + SystemInfo.supportsInstancing);
			sb.AppendLine("supportsLocationService = " + SystemInfo.supportsLocationService);
			sb.AppendLine("supportsRenderTextures = " + SystemInfo.supportsRenderTextures);
			sb.AppendLine("supportsShadows = " + SystemInfo.supportsShadows);
			sb.AppendLine("supportsStencil = " + SystemInfo.supportsStencil);
			sb.AppendLine("supportsVertexPrograms = " + SystemInfo.supportsVertexPrograms);
			sb.AppendLine("supportsVibration = " + SystemInfo.supportsVibration);
			sb.AppendLine("systemMemorySize = " + SystemInfo.systemMemorySize);
			sb.Append("SupportsRenderTextureFormat = ");
			// Walks every RenderTextureFormat value and appends those the device supports, each
			// followed by ", ", so the list ends with a trailing separator.
			foreach (var value in Enum.GetValues(typeof(RenderTextureFormat)))
			{
				if (SystemInfo.SupportsRenderTextureFormat((RenderTextureFormat)value))
				{
					sb.Append(value + ", ");
				}
			}
			Debug.Log(sb);
		}
	}
}
