using System.Collections.Generic;
using System.Linq;

namespace Zaltara.Client.Entities.Data
{
    /// <summary>
    /// A map position, sent as an INT_ARRAY or a FLOAT_ARRAY of three values. The components are
    /// kept as floats, with the array type the position travels as.
    /// </summary>
    public class Vec3D
    {
        private readonly float px;
        private readonly float py;
        private readonly float pz;
        private readonly bool useFloat;

        /// <summary>
        /// The wrapper must hold an INT_ARRAY or a FLOAT_ARRAY of three values; any other type
        /// throws InvalidCastException.
        /// </summary>
        public static Vec3D FromArray(SOLLAVODataWrapper wrapper)
        {
            if (wrapper.Type == (int) SOLLAVODataType.FLOAT_ARRAY)
            {
                float[] f = ((ICollection<float>) wrapper.Data).ToArray();
                return new Vec3D(f[0], f[1], f[2]);
            }

            int[] i = ((ICollection<int>) wrapper.Data).ToArray();
            return new Vec3D(i[0], i[1], i[2]);
        }

        public Vec3D(int px, int py, int pz)
        {
            this.px = px;
            this.py = py;
            this.pz = pz;
            useFloat = false;
        }

        public Vec3D(float px, float py, float pz)
        {
            this.px = px;
            this.py = py;
            this.pz = pz;
            useFloat = true;
        }

        public float X { get => px; }
        public float Y { get => py; }
        public float Z { get => pz; }

        /// <summary>
        /// The FromArray counterpart: a FLOAT_ARRAY or INT_ARRAY wrapper for ISFSObject.Put or
        /// ISFSArray.Add.
        /// </summary>
        public SOLLAVODataWrapper ToArray()
        {
            if (useFloat)
                return new SOLLAVODataWrapper(SOLLAVODataType.FLOAT_ARRAY, new List<float> { px, py, pz });

            return new SOLLAVODataWrapper(SOLLAVODataType.INT_ARRAY, new List<int> { (int) px, (int) py, (int) pz });
        }
    }
}
