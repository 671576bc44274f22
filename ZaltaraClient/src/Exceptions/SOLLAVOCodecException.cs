/*
 * Exception that carries only a message, with no inner exception and no error data.
 */
using System;

namespace Zaltara.Client.Exceptions
{
    public class SOLLAVOCodecException : Exception
    {
        public SOLLAVOCodecException(string message) : base(message) { }
    }
}
