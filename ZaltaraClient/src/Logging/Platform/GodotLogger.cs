/*
 * Sends already formatted log lines to Godot's output. Errors go through PushError, warnings go
 * through PushWarning, and other levels go through GD.Print.
 */
using System;
using Godot;

namespace Zaltara.Client.Logging.Platform
{
    internal class GodotLogger : BaseLogger
    {
        internal GodotLogger(Type origin) : base(origin)
        {
        }

        protected override void Print(LogLevel level, string message)
        {
            if (level == LogLevel.ERROR)
                GD.PushError(message);

            else if (level == LogLevel.WARN)
                GD.PushWarning(message);

            else
                GD.Print(message);
        }
    }
}
