// Part of the stand-in for the Unity engine: Debug, writing to the console and to EngineLoop.Logs.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static bool isDebugBuild { get { return true; } }

		public static void Log(object message) { EngineLoop.WriteLog(Text(message)); }
		public static void LogWarning(object message) { EngineLoop.WriteLog("Warning: " + Text(message)); }
		public static void LogError(object message) { EngineLoop.WriteLog("Error: " + Text(message)); }
		public static void LogException(Exception exception) { EngineLoop.WriteLog("Exception: " + exception); }

		static string Text(object message) { return message == null ? "Null" : message.ToString(); }
	}
}
