/*
 * Appends timestamped lines to a log file in the shared application data folder, serializing
 * writes with a lock and silently dropping any message whose write fails.
 */
using App.Resources;
using System;
using System.IO;

namespace Sollavik
{
	public static class Logger
	{
		private static readonly string LogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Sollavik", StringTable.F());
		private static readonly object lockObj = new object();
		public static void Log(string msg)
		{
			try
			{
				lock (lockObj)
				{
					string contents = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {msg}" + Environment.NewLine;
					File.AppendAllText(LogPath, contents);
				}
			}
			catch
			{
			}
		}
		public static void Log(string fmt, params object[] args)
		{
			// Formatting runs outside the inner try, so a bad format string throws to the caller.
			Log(string.Format(fmt, args));
		}
	}
}
