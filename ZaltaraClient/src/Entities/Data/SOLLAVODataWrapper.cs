namespace Zaltara.Client.Entities.Data
{
    /// <summary>
    /// Pairs a raw value with its protocol type code, which is the SOLLAVODataType value as an int.
    /// </summary>
    public class SOLLAVODataWrapper
    {
        private readonly int type;
        private readonly object data;

        public int Type
        {
            get { return type; }
        }

        public object Data
        {
            get { return data; }
        }

        public SOLLAVODataWrapper(int type, object data)
        {
            this.type = type;
            this.data = data;
        }

        public SOLLAVODataWrapper(SOLLAVODataType tp, object data)
        {
            type = (int) tp;
            this.data = data;
        }
    }
}
