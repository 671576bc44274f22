namespace Zaltara.Client.Controllers
{
    internal interface IResponseHandler
    {
        /// <summary>
        /// The handler gets the owning ElneRen instance together with the response, so it can
        /// update client state directly.
        /// </summary>
        void HandleResponse(ElneRen sollavo, BitSwarm.IO.IResponse resp);
    }
}
