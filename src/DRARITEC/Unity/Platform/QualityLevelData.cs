using System;
using System.Linq;
using UnityEngine;

namespace DRARITEC.Unity.Platform
{

	/// <summary>
	/// This is copy of Unity's quality settings, but only with parameters that needed to determine level of quality, not actual quality settings.
	/// 
	/// Unity have twenty settings total, but I'm interested only in Name and AntiAliaising for now. Maybe in future I will add additional parameters.
	/// </summary>
	public class QualityLevelData : ScriptableObject {

			/// <summary>
			/// Resource name that Load looks up.
			/// </summary>
			public const string FileName = "QualityLevelData";

			[Serializable]
			public class QualityLevel {
				
				public string Name;
				public int AntiAliasing;

				/// <summary>
				/// Copies the name and antialiasing of whichever quality level is currently active.
				/// </summary>
				public void InitFrimQualitySettings()
				{
						var level = QualitySettings.GetQualityLevel();
						Name = QualitySettings.names[level];
						AntiAliasing = QualitySettings.antiAliasing;
				}
			}
			public QualityLevel[] Levels;
			/// <summary>
			/// Returns null, after logging, when the asset is missing from Resources.
			/// </summary>
			public static QualityLevelData Load()
			{
				var res = Resources.Load<QualityLevelData>(FileName);
				if (res == null)
				{
					Debug.Log("Can't load 'QualityLevelData' from resources.");
				}
				return res;
			}

			/// <summary>
			/// Not used for now. Was a helper for editor. Needed to create a number of profiles quickly.
			/// </summary>
			/// <returns></returns>
			public static QualityLevelData CreateFromQualitySettings()
			{
				var ret = new System.Collections.Generic.List<QualityLevelData.QualityLevel>();

				//Keep current level
				var level = QualitySettings.GetQualityLevel();
				for (var n = 0; n < QualitySettings.names.Length; ++n)
				{
						// Each level must be made active before it can be read, so the previous
						// level is restored afterwards.
						QualitySettings.SetQualityLevel(n, applyExpensiveChanges: true);
						Debug.Log("Dump quality settings: " + QualitySettings.names[n]);

						var settings = new QualityLevel();
						settings.InitFrimQualitySettings();

						ret.Add(settings);
				}

				//Restore previous level
				QualitySettings.SetQualityLevel(level);

				var data = CreateInstance<QualityLevelData>();
				data.Levels = ret.ToArray();

				return data;
			}
	}
}
