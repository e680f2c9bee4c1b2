using System;

namespace DRARITEC.Generic.Extensions
{
	public static class ActionExtensions
	{
		/// <summary>
		/// Invokes the action when anything subscribed to it.
		/// </summary>
		public static void Dispatch<T>(this Action<T> action, T arg)
		{
			if (action != null)
			{
				action(arg);
			}
		}
	}
}
