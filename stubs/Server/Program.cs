// A stand-in for the game server, not the real one.
using System.Runtime.InteropServices;
namespace Zaltara.Server
{
    /// <summary>
    /// Starts the stand-in from the command line, e.g.
    /// dotnet run --project stubs/Server -- --port 9933 --zone BasicExamples
    /// and runs until Ctrl+C.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            ServerSettings settings;

            try
            {
                settings = ServerSettings.Parse(args);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 2;
            }

            using (GameServer server = GameServer.Start(settings, line => Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff ") + line)))
            {
                ManualResetEventSlim stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
                using PosixSignalRegistration term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, ctx => { ctx.Cancel = true; stop.Set(); });
                stop.Wait();
            }

            return 0;
        }
    }
}
