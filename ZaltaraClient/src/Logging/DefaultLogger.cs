/*
 * Console implementation of the logger's print step. Errors go to standard error in red, warnings
 * go to standard output in dark yellow, and all other levels go to standard output in the default
 * color.
 */
using System;

namespace Zaltara.Client.Logging
{
    internal class DefaultLogger : BaseLogger
    {
        internal DefaultLogger(Type origin) : base(origin)
        {
        }

        protected override void Print(LogLevel level, string message)
        {
            if (level == LogLevel.ERROR)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.Error.WriteLine(message);
                // Restores the console colors so that later output is not tinted.
                Console.ResetColor();
            }
            else if (level == LogLevel.WARN)
            {
                Console.ForegroundColor = ConsoleColor.DarkYellow;
                Console.WriteLine(message);
                Console.ResetColor();
            }
            else
                Console.WriteLine(message);
        }
    }
}
