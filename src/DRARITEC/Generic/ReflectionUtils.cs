using System;
using System.Collections.Generic;

namespace DRARITEC.Generic
{
	public static class ReflectionUtils
	{
		/// <summary>
		/// Sets each public property named by a key to its value parsed from the string (bool, enum,
		/// string, int). Keys that name no writable property are skipped.
		/// </summary>
		public static void InitObjectFromDictionary(object target, Dictionary<string, string> values)
		{
			foreach (var pair in values)
			{
				var property = target.GetType().GetProperty(pair.Key);
				if (property == null || !property.CanWrite)
				{
					continue;
				}
				var type = property.PropertyType;
				var value = type.IsEnum
					? Enum.Parse(type, pair.Value, true)
					: Convert.ChangeType(pair.Value, type, System.Globalization.CultureInfo.InvariantCulture);
				property.SetValue(target, value, null);
			}
		}
	}
}
