namespace Zaltara.Client.Util.Monitor
{
    interface ILagMonitor
    {
        void Start();

        void Stop();

        void Destroy();

        void Execute();

        bool IsRunning
        {
            get;
        }

        /// <summary>
        /// Invoked when a new reply to PING message comes in
        /// </summary>
        double OnPingPong();

        /// <summary>
        /// After executing OnPingPong, read these after your listeners would've been called.
        /// </summary>
        double MinValue
        {
            get;
        }

        /// <summary>
        /// Read this together with MinValue after OnPingPong, as noted above.
        /// </summary>
        double MaxValue
        {
            get;
        }
    }
}
