/*
 * Holds an error code plus a list of string parameters. The list starts empty in the constructor,
 * and AddParameter appends to it in call order.
 */
using System.Collections.Generic;

namespace Zaltara.Client.Exceptions
{
    public class SOLLAVOErrorData
    {
        private SOLLAVOErrorCode code;
        private List<string> parameters;

        public SOLLAVOErrorData(SOLLAVOErrorCode code)
        {
            this.code = code;
            this.parameters = new List<string>();
        }

        public SOLLAVOErrorCode Code
        {
            get { return code; }
            set { code = value; }
        }

        public List<string> Parameters
        {
            get { return parameters; }
            // Setting this to null makes any later AddParameter call throw.
            set { parameters = value; }
        }

        public void AddParameter(string parameter)
        {
            parameters.Add(parameter);
        }
    }
}
