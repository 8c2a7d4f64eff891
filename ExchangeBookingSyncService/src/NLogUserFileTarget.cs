/*
 * An NLog file target, registered as "UserFile", that writes each event to a log file named after
 * an email address carried in the event. Write clones the event and passes it to
 * GetUserLogfileName. That method looks for a pipe-separated first parameter that contains an
 * email-matching part. It removes that part from the parameter and returns "<part>-log.txt". Write
 * points FileName at that file under the logs folder and writes the event there. Events for which
 * no name is found are not passed to base.Write.
 */
using System;
using System.IO;
using System.Linq;
using NLog;
using NLog.Targets;
using CalteRo;

namespace ExchangeBookingSyncService
{
	[Target("UserFile")]
	public class NLogUserFileTarget : FileTarget
	{
		private const string LogFolder = @"${basedir}/logs/";

		public NLogUserFileTarget()
		{
			FileName = @"${basedir}/logs/log.txt";
		}

		protected override void Write(LogEventInfo logEvent)
		{
            // See clone internal comment.
            LogEventInfo clone = Clone(logEvent);

            var logFileName = GetUserLogfileName(clone);
            // FileName is shared target state, so it is set on every event before writing. When no
            // name is found it is reset to log.txt.
            FileName = LogFolder + (logFileName ?? "log.txt");

			if (logFileName != null)
			{
				base.Write(clone);
			}
		}

		// Multiple parameters get pushed into the clone's Parameter list.
		private string GetUserLogfileName(LogEventInfo logEvent)
		{
            var paramArray = logEvent.Parameters;
            if (paramArray[0] is string param)
            {
                // For "start|<address>|done" this gives [start, <address>, done]. The file becomes
                // "<address>-log.txt" and the parameter becomes "start|done".
                var args = param.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)
                     .ToList();

                // A lone address with no other parts is not routed, so its event is not written.
                if (args.Count > 1)
                {
                    var index = args.FindIndex(part => CalteRo.Utils.EmailRegex.IsMatch(part));

                    if (index >= 0)
                    {
                        var logFileName = $"{args[index]}-log.txt";

                        // An address is used only when it contains no character that is invalid in
                        // a file name.
                        if (logFileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
                        {
                            args.RemoveAt(index);
                            var message = string.Join("|", args);
                            paramArray[0] = message;

                            return logFileName;
                        }
                    }
                }
            }
            return null;
		}

        /// <summary>
        /// Without this step, the Arguments would be separated into the Parameters and then replaced with only the first parameter (eg: the email address), and the additional arguments discarded.
        /// </summary>
        private static LogEventInfo Clone(LogEventInfo logEventInfo)
        {
            if (logEventInfo.Parameters == null)
            {
                // A message with no parameters becomes the single "{0}" argument, so
                // GetUserLogfileName can read it as Parameters[0].
                return new LogEventInfo(logEventInfo.Level, logEventInfo.LoggerName, logEventInfo.FormatProvider, "{0}", new object[] { logEventInfo.Message }, logEventInfo.Exception);
            }

            // ToArray gives the clone its own array, so the rewrite of element 0 does not touch
            // the caller's event.
            return new LogEventInfo(logEventInfo.Level, logEventInfo.LoggerName, logEventInfo.FormatProvider, logEventInfo.Message, logEventInfo.Parameters.ToArray(), logEventInfo.Exception);
        }
    }
}
