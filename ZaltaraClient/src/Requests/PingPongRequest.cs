namespace Zaltara.Client.Requests
{
    /// <summary>
    /// Sent by the lag monitor. It carries an empty object; the server's reply measures the round
    /// trip.
    /// </summary>
    class PingPongRequest : BaseRequest
    {
        public PingPongRequest() : base(BaseRequest.PingPong)
        {
        }

        internal override void Execute(ElneRen sollavo)
        {
        }

        internal override void Validate(ElneRen sollavo)
        {
        }
    }
}
