/*
 * Writes the program's log lines to standard error. A message with no arguments is written as it
 * is, so text holding braces (XML) stays intact. Arguments the format does not name, such as an
 * exception passed after a message, are appended.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace MonoTouch.Design {
	public static class LoggingService {
		public static void LogError (string format, params object[] args)
		{
			Log ("ERROR", format, args);
		}

		public static void LogWarning (string format, params object[] args)
		{
			Log ("WARNING", format, args);
		}

		public static void LogInfo (string format, params object[] args)
		{
			Log ("INFO", format, args);
		}

		static void Log (string level, string format, object[] args)
		{
			var message = format;
			if (args.Length > 0) {
				message = string.Format (format, args);
				var named = Regex.Matches (format, @"\{(\d+)").Select (m => int.Parse (m.Groups [1].Value)).ToArray ();
				for (int i = 0; i < args.Length; i++)
					if (!named.Contains (i))
						message += " " + args [i];
			}
			Console.Error.WriteLine ("{0}: {1}", level, message);
		}
	}
}
