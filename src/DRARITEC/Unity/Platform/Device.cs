/*
 * Creates one Device on first access and fills its Settings in two steps. Detection from
 * SystemInfo runs first. Then the first matching row of a semicolon-separated device database in
 * Resources may overwrite those values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using DRARITEC.Generic;
using UnityEngine;

namespace DRARITEC.Unity.Platform
{
	/// <summary>
	/// Singleton. Provides information about current device and build.
	/// </summary>
	public class Device
	{
		const string DefaultDeviceDatabasePath = "Config/Generated/DeviceDatabase.csv";

		public string ModelName
		{
			get;
			private set;
		}

		public OperatingSystem OS
		{
			get;
			private set;
		}
		/// <summary>
		/// Quality settings that could be tweaked and persisted (by user for example). Also could be set in settings for device (using DeviceDatabase.csv)
		/// </summary>
		public DeviceSettings Settings
		{
			get;
			private set;
		}
		/// <summary>
		/// Singleton
		/// </summary>
		public static Device Instance
		{
			get;
			private set;
		}

		/// <summary>
		/// Settings must exist before Init, since detection writes straight into it.
		/// </summary>
		static Device() {
			Instance = new Device();
			Instance.Settings = new DeviceSettings();
			Instance.Init();
		}
		/// <summary>
		/// Auto-detect capabilities
		/// </summary>
		private void Init()
		{
			AutoDetectCapabilities();
			
			// Runs after detection, so a matching row overrides detected values; a failed load
			// keeps them.
			if (TryLoadFromDeviceDatabase())
			{
				Debug.Log("Loaded additional device information from device database");
			}
		}

		private void AutoDetectCapabilities()
		{
			ModelName = SystemInfo.deviceModel;
			OS = OperatingSystem.Android;
			Settings.EnableAntialiasing = ShouldEnableAntialiasing();

			// MultiBlob is used unless both render textures and image effects are supported.
			if (SystemInfo.supportsRenderTextures && SystemInfo.supportsImageEffects)
			{
				Settings.ShadowsType = ShadowsType.Rendered;
			}
			else
			{
				Settings.ShadowsType = ShadowsType.MultiBlob;
			}

			Settings.TargetFPS = 60;

			SelectQualityProfile();
		}

		private void SelectQualityProfile()
		{
			// Starts at the first Unity quality name; only when antialiasing is enabled does the
			// first listed level with nonzero AntiAliasing replace it.
			Settings.QualityProfile = QualitySettings.names[0];
			var data = QualityLevelData.Load();
			foreach (var level in data.Levels)
			{
				if (Settings.EnableAntialiasing && level.AntiAliasing != 0)
				{
					Settings.QualityProfile = level.Name;
					break;
				}
			}
		}

		private bool ShouldEnableAntialiasing()
		{
			return false;
		}

		/// <summary>
		/// Can load additional information about device capabilities from database
		/// </summary>
		/// <returns></returns>
		private bool TryLoadFromDeviceDatabase()
		{
			var res = Resources.Load(DefaultDeviceDatabasePath, typeof(TextAsset)) as TextAsset;
			if (res == null)
			{
				Debug.LogWarning("Device database not loaded");
				return false;
			}
			using (var reader = new StringReader(res.text))
			{
				string line = reader.ReadLine();
				var headers = SplitAndTrimLine(line);

				while ((line = reader.ReadLine()) != null)
				{
					var lineParts = SplitAndTrimLine(line);
					// Empty lines give empty arrays and are skipped, as are rows made only of
					// blank cells.
					if (Array.TrueForAll(lineParts, string.IsNullOrEmpty))
					{
						continue;
					}

					// The ModelName cell becomes a whole-string, case-insensitive regex, e.g.
					// "Model.*" gives "^Model.*$"; the first matching row wins and ends the scan.
					var pattern = "^" + FindValue("ModelName", headers, lineParts) + "$";
					if (string.Compare(ModelName, pattern, true) == 0 || Regex.IsMatch(ModelName, pattern, RegexOptions.IgnoreCase))
					{
						var dict = new Dictionary<string, string>();
						// Cells beyond the header count are dropped, missing trailing cells leave
						// their header out, and a repeated header makes Dictionary.Add throw.
						for (int i = 0; i < headers.Length; i++)
						{
							if (i < lineParts.Length)
							{
								dict.Add(headers[i], lineParts[i]);
							}
						}

						ReflectionUtils.InitObjectFromDictionary(Settings, dict);
						return true;
					}
				}
			}
			return false;
		}

		static string[] SplitAndTrimLine(string line)
		{
			if (!string.IsNullOrEmpty(line))
			{
				// Cells are split on ';' and trimmed.
				return line.Split(';').Select(entry => entry.Trim()).ToArray();
			}
			return new string[0];
		}

		static string FindValue(string key, string[] keys, string[] values)
		{
			// Empty string when the key is absent or the row is too short to reach its column.
			var index = Array.IndexOf(keys, key);
			return index >= 0 && index < values.Length ? values[index] : string.Empty;
		}
	}
}
