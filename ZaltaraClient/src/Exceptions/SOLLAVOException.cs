using System;

namespace Zaltara.Client.Exceptions
{
    public class SOLLAVOException : Exception
    {
        private readonly SOLLAVOErrorData errorData;

        public SOLLAVOException() { }

        public SOLLAVOException(string message) : base(message) { }

        public SOLLAVOException(string message, SOLLAVOErrorData data) : base(message)
        {
            errorData = data;
        }

        public SOLLAVOException(string message, Exception exception) : base(message, exception) { }

        /// <summary>
        /// Null unless the exception was built with the constructor that takes SOLLAVOErrorData.
        /// </summary>
        public SOLLAVOErrorData ErrorData
        {
            get { return errorData; }
        }
    }
}
