// Stand-in for Unity's Debug: log lines to the console (EngineLoop.LogToConsole) and to EngineLoop.LogHook;
// errors and exceptions are counted in EngineLoop.LoggedErrors. No context objects, no Break, no drawing.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static bool isDebugBuild { get { return true; } }

		public static void Log(object message) { EngineLoop.WriteLog("Log", Convert.ToString(message)); }

		public static void LogWarning(object message) { EngineLoop.WriteLog("Warning", Convert.ToString(message)); }

		public static void Log(object message, Object context) { Log(message); }

		public static void LogError(object message) { EngineLoop.WriteLog("Error", Convert.ToString(message)); }

		public static void LogError(object message, Object context) { LogError(message); }

		public static void LogException(Exception exception) { EngineLoop.WriteLog("Exception", exception.ToString()); }
	}
}
