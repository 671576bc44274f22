/*
 * Protocol codec between packets and controller messages. On read, it parses the controller id and
 * request id, then either copies the remaining bytes (raw) or decodes an object (standard). It
 * wraps the result in a Response and hands it to the controller registered under that id. On
 * write, it checks or serializes the request content into bytes, then passes the request to the
 * I/O handler for framing and sending.
 */
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Exceptions;
using Zaltara.Client.Logging;
using Zaltara.Client.Util;
using System;

namespace Zaltara.Client.BitSwarm.IO
{
    internal class SOLLAVOProtocolCodec : IProtocolCodec
    {
        private readonly ILogger log;
        private readonly IOHandler ioHandler;
        private readonly BitSwarmClient bitSwarm;

        public SOLLAVOProtocolCodec(BaseIOHandler handler)
        {
            ioHandler = handler;
            bitSwarm = handler.BitSwarm;
            log = ServiceProvider.GetLogger(GetType());
        }

        /// <summary>
        /// The raw flag comes from the caller and decides whether content is parsed at all.
        /// </summary>
        public void OnPacketRead(ByteBuffer buff, TransportType txType, bool isRaw)
        {
            if (isRaw)
                OnRawPacketRead(buff, txType);
            else
                OnStdPacketRead(buff, txType);
        }

        private void OnRawPacketRead(ByteBuffer buff, TransportType txType)
        {
            // Read controller and request ids
            int cid = buff.Get();
            // A 16-bit request id follows the one-byte controller id. Everything after it is
            // content.
            short rid = buff.GetInt16();

            // Wrap the content raw data
            byte[] content = new byte[buff.Remaining()];
            buff.Get(content);

            // Raw responses keep the bytes unparsed and are flagged raw, so receivers must read
            // RawContent.
            Response res = new Response(cid, rid, content, txType, true);

            // Dispatch
            DispatchResponse(res);
        }

        public void OnStdPacketRead(ByteBuffer buff, TransportType txType)
        {
            // Read controller and request ids
            int cid = buff.Get();
            short rid = buff.GetInt16();

            // Get format 
            SOLLAVOObject resObj = SOLLAVOObject.NewFromBinaryData(buff);

            // The decoded object is dumped only at PROTOCOL level.
            switch (bitSwarm.NetDebugLevel)
            {
                case NetDebugLevel.PROTOCOL:
                    log.Info("Incoming, {0}, {1}", txType, resObj.GetDump());
                    break;
            }

            Response res = new Response(cid, rid, resObj, txType, false);

            // Dispatch
            DispatchResponse(res);
        }

        public void OnPacketWrite(IRequest request)
        {
            if (request.IsRaw)
                OnRawPacketWrite(request);
            else
                OnStdPacketWrite(request);
        }

        private void OnRawPacketWrite(IRequest request)
        {
            object content = request.Content;

            // Raw requests must already hold a byte array; any other type throws before reaching
            // the I/O handler.
            if (!(content is byte[]))
            {
                throw new InvalidOperationException("Invalid type: " + content.GetType() + ", expected byte[]");
            }

            switch (bitSwarm.NetDebugLevel)
            {
                case NetDebugLevel.PROTOCOL:
                    log.Info("Outgoing, {0}, {1}", request.Transport, ByteUtils.HexDump((byte[])content));
                    break;
            }

            ioHandler.OnDataWrite(request);
        }

        public void OnStdPacketWrite(IRequest request)
        {
            ISFSObject content = (ISFSObject)request.Content;
            // Content is replaced in place with its serialized bytes because the I/O handler casts
            // Content to byte[]. Afterwards the request no longer holds the original object.
            request.Content = content.ToBinary();

            switch (bitSwarm.NetDebugLevel)
            {
                case NetDebugLevel.PROTOCOL:
                    log.Info("Outgoing, {0}, {1}", request.Transport, content.GetDump());
                    break;
            }

            ioHandler.OnDataWrite(request);
        }

        public IOHandler GetIOHandler()
        {
            return ioHandler;
        }

        private void DispatchResponse(IResponse resp)
        {
            // An unknown controller id throws rather than dropping the response silently.
            IController controller = bitSwarm.GetController(resp.ControllerId);

            if (controller == null)
            {
                throw new SOLLAVOException("Cannot handle server response. Unknown controller, id: " + resp.ControllerId);
            }

            controller.HandleMessage(resp);
        }
    }
}
