using System.Text;
using UnityEngine;

namespace DRARITEC.BuildUtils
{
	/// <summary>
	/// What the running build is: its platform and whether it is a development build.
	/// </summary>
	public static class BuildInfo
	{
		public static string AsString(bool multiline)
		{
			var sb = new StringBuilder();
			sb.Append("Platform: ").Append(Application.platform).Append(multiline ? "\n" : ", ");
			sb.Append("Development build: ").Append(Debug.isDebugBuild);
			return sb.ToString();
		}
	}
}
