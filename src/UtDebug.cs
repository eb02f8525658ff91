/*
 * Formats messages with string.Format and passes them to Unity's Debug.Log or Debug.LogError.
 */
using UnityEngine;

namespace live2d
{
	internal class UtDebug
	{
		internal static void println(string format, object[] args)
		{
			Debug.Log(string.Format(format, args));
		}

		internal static void error(string format, params object[] args)
		{
			Debug.LogError(string.Format(format, args));
		}
	}
}
