/*
 * Exception that carries only a message, passed straight to System.Exception.
 */
namespace Zaltara.Client.Serialization {

    class SOLLAVOCodecError : System.Exception {
        public SOLLAVOCodecError(string message) : base(message) { }
    }
}
