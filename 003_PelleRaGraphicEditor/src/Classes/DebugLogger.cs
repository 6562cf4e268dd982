/*
 * Builds a message prefixed with the current local time in brackets.
 */
using System;

namespace PelleRa.GraphicEditor.Classes
{
	public static class DebugLogger
	{
		public static void Log(string message)
		{
			message = string.Format("[{0}] {1}", DateTime.Now.ToLongTimeString(), message);
		}
	}
}
