using System;

namespace Zaltara.Client.Entities.Data
{
    /// <summary>
    /// Represents a three-dimensional vector with float precision. Useful for measuring positions, general vector math, and so on.
    /// </summary>
    /// <remarks>
    /// The class is also supposed to be immutable but that can't be enforced since most C# classes contain at least one setter. Please consider
    /// it immutable and avoid modifying values. The core netcode for ElneRenServer is already tangled with Vec2 internally and there isn't a
    /// good proposal yet for revamping it.
    /// </remarks>
    public class SOLLAVOVector3
    {
        /// <summary>
        /// Mutable through X, Y and Z, but every operator and method returns a new instance and
        /// leaves its operands unchanged.
        /// </summary>
        protected float x;
        protected float y;
        protected float z;

        /// <summary>
        /// Creates a vector object with all components set to 0.
        /// </summary>
        public static SOLLAVOVector3 Empty()
        {
            // Returns a new instance on each call, so changing one empty vector never affects
            // another.
            return new SOLLAVOVector3(0, 0, 0);
        }

        /// <summary>
        /// Creates a new vec3 vector.
        /// </summary>
        /// <param name="x">The x coordinate of the vector.</param>
        /// <param name="y">The y coordinate of the vector.</param>
        /// <param name="z">The z coordinate of the vector.</param>
        public SOLLAVOVector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>
        /// Copies the components. A null argument throws NullReferenceException.
        /// </summary>
        public SOLLAVOVector3(SOLLAVOVector3 vec3)
        {
            this.x = vec3.x;
            this.y = vec3.y;
            this.z = vec3.z;
        }

        public float X { get => x; set => x = value; }
        public float Y { get => y; set => y = value; }
        public float Z { get => z; set => z = value; }
        /// <summary>
        /// The squared length avoids the square root. IsNormalized compares it with 1 within
        /// EPSILON, e.g. (1, 2, 2) gives 9, so it is not normalized.
        /// </summary>
        private float LengthSquared => x * x + y * y + z * z;

        /// <summary>
        /// Returns the length of the vector, calculated as the square root of the sum of its components squared.
        /// </summary>
        public float Length => (float)Math.Sqrt(LengthSquared);

        /// <summary>
        /// Checks whether the vector has a length of one (1).
        /// </summary>
        public Boolean IsNormalized => Math.Abs(LengthSquared - 1) < EPSILON;

        /// <summary>
        /// Returns the sum of a Vec3 and an other Vec3.
        /// </summary>
        public static SOLLAVOVector3 operator +(SOLLAVOVector3 left, SOLLAVOVector3 right)
        {
            return new SOLLAVOVector3(left.x + right.x, left.y + right.y, left.z + right.z);
        }

        public static SOLLAVOVector3 operator -(SOLLAVOVector3 left, SOLLAVOVector3 right)
        {
            return new SOLLAVOVector3(left.x - right.x, left.y - right.y, left.z - right.z);
        }

        /// <summary>
        /// Component-wise: (1, 2, 3) * (4, 5, 6) = (4, 10, 18).
        /// </summary>
        public static SOLLAVOVector3 operator *(SOLLAVOVector3 left, SOLLAVOVector3 right)
        {
            return new SOLLAVOVector3(left.x * right.x, left.y * right.y, left.z * right.z);
        }

        public static SOLLAVOVector3 operator /(SOLLAVOVector3 left, SOLLAVOVector3 right)
        {
            // Any exactly-zero divisor component throws instead of producing Infinity or NaN. Tiny
            // non-zero components still pass.
            if(right.x == 0 || right.y == 0 || right.z == 0)
            {
                throw new DivideByZeroException();
            }
            return new SOLLAVOVector3(left.x / right.x, left.y / right.y, left.z / right.z);
        }

        /// <summary>
        /// Normalizes the vector to have a length of one (1). The result is returned in a new vector, leaving the original untouched.
        /// </summary>
        /// <returns>Vec3 object with normalized X, Y, Z</returns>
        public SOLLAVOVector3 Normalize()
        {
            float length = this.Length;

            // Near-zero vectors give (0, 0, 0) rather than NaN components. (1, 2, 2) has length 3
            // and becomes (1/3, 2/3, 2/3).
            if(length < EPSILON)
            {
                return new SOLLAVOVector3(0, 0, 0);
            }
            else
            {
                return new SOLLAVOVector3(x / length, y / length, z / length);
            }
        }

        /// <summary>
        /// Returns the dot product of this vector and another vector. The dot product can be used as a rough measure of how parallel two vectors are to each other.
        /// </summary>
        public float Dot(SOLLAVOVector3 vec)
        {
            // Null arguments throw ArgumentException, not ArgumentNullException, here and in the
            // other vector methods.
            if (vec == null)
            {
                throw new ArgumentException("Vector argument cannot be null");
            }

            return this.x * vec.x + this.y * vec.y + this.z * vec.z;
        }

        /// <summary>
        /// Returns the distance between this vector and another vector.
        /// </summary>
        public float DistanceTo(SOLLAVOVector3 vec)
        {
            if(vec == null)
            {
                throw new ArgumentException("Vector argument cannot be null");
            }

            float diffX = x - vec.x;
            float diffY = y - vec.y;
            float diffZ = z - vec.z;

            // For example, (0, 0, 0) to (1, 2, 2) gives sqrt(1 + 4 + 4) = 3.
            return (float)Math.Sqrt(diffX * diffX + diffY * diffY + diffZ * diffZ);
        }

        /// <summary>
        /// Returns the squared distance between this vector and another vector. In other words, that's the distanceTo() algorithm without the square root operation included.
        /// Useful if you don't need to know the exact distance between two vectors, but relative distances. For example, you have three vector and want to know which one is closer to a certain fourth vector.
        /// </summary>
        public float DistanceSquaredTo(SOLLAVOVector3 vec)
        {
            if (vec == null)
            {
                throw new ArgumentException("Vector argument cannot be null");
            }

            float diffX = x - vec.x;
            float diffY = y - vec.y;
            float diffZ = z - vec.z;

            // The same example gives 9. Ordering by this value matches ordering by distance.
            return diffX * diffX + diffY * diffY + diffZ * diffZ;
        }

        /// <summary>
        /// Returns the resulting vector derived from the absolute values of this vector's components.
        /// </summary>
        public SOLLAVOVector3 Abs()
        {
            return new SOLLAVOVector3(Math.Abs(x), Math.Abs(y), Math.Abs(z));
        }

        /// <summary>
        /// Computes and returns the minimum values for each component between this vector and an other vector.
        /// For example, you can quickly compute the ground position under two entities using the Y coordinate of both vectors and then take the smaller value.
        /// </summary>
        public SOLLAVOVector3 Min(SOLLAVOVector3 vec)
        {
            if (vec == null)
            {
                throw new ArgumentException("Vector argument cannot be null");
            }

            return new SOLLAVOVector3(Math.Min(x, vec.x), Math.Min(y, vec.y), Math.Min(z, vec.z));
        }

        /// <summary>
        /// Computes and returns the maximum values for each component between this vector and an other vector.
        /// </summary>
        public SOLLAVOVector3 Max(SOLLAVOVector3 vec)
        {
            if (vec == null)
            {
                throw new ArgumentException("Vector argument cannot be null");
            }

            return new SOLLAVOVector3(Math.Max(x, vec.x), Math.Max(y, vec.y), Math.Max(z, vec.z));
        }

        /// <summary>
        /// Computes a new vector by taking the greatest integer that is less than or equal to the components of this vector.
        /// </summary>
        public SOLLAVOVector3 Floor()
        {
            return new SOLLAVOVector3((float)Math.Floor(x), (float)Math.Floor(y), (float)Math.Floor(z));
        }

        /// <summary>
        /// Returns a new vector whose components are rounded up to the smallest integer that is greater than or equal to the components of this vector.
        /// </summary>
        public SOLLAVOVector3 Ceil()
        {
            return new SOLLAVOVector3((float)Math.Ceiling(x), (float)Math.Ceiling(y), (float)Math.Ceiling(z));
        }

        /// <summary>
        /// Returns a new vector whose components are rounded up to the nearest integer.
        /// </summary>
        public SOLLAVOVector3 Round()
        {
            // Halves round to even by default: 2.5 becomes 2 and 3.5 becomes 4.
            return new SOLLAVOVector3((float)Math.Round(x), (float)Math.Round(y), (float)Math.Round(z));
        }

        /// <summary>
        /// Returns the result of the linear interpolation between the current vector and the passed one using a custom weight.
        /// For example, a lerp() call with a weight of 0 would return a copy of this vector but the same call with a weight of 1 would return a copy of the passed vector. A lerp call with a weight of 0.5 would return a vector right in the middle between this vector and the passed one.
        /// </summary>
        public SOLLAVOVector3 Lerp(SOLLAVOVector3 vec, float weight)
        {
            if (vec == null)
            {
                throw new ArgumentException("Vector argument cannot be null");
            }

            // Weight is not clamped, so values outside 0..1 extrapolate along the line through
            // both vectors.
            return new SOLLAVOVector3 (x + (vec.x - x) * weight, y + (vec.y - y) * weight, z + (vec.z - z) * weight);
        }

        /// <summary>
        /// Returns the cross product of this vector and an other vector.The cross product is the result of a vector orthogonal to the two vectors. The order of the vectors determines the orientation of the new vector (from vec to v).
        /// </summary>
        public SOLLAVOVector3 Cross(SOLLAVOVector3 vec)
        {
            if (vec == null)
            {
                throw new ArgumentException("Vector argument cannot be null");
            }

            // Order matters: (1, 0, 0) cross (0, 1, 0) = (0, 0, 1), and swapping gives (0, 0, -1).
            // Parallel vectors give the zero vector.
            return new SOLLAVOVector3(y * vec.z - z * vec.y, z * vec.x - x * vec.z, x * vec.y - y * vec.x);
        }

        /// <summary>
        /// Rotates this vector around a normalized axis by the given angle. The result is returned in a new vector, leaving the original vector untouched.
        /// </summary>
        public SOLLAVOVector3 Rotate(SOLLAVOVector3 axis, float angle)
        {
            if (axis == null)
            {
                throw new ArgumentException("Axis argument cannot be null");
            }

            // Rodrigues' formula needs a unit axis, since any other length would scale and skew
            // the result. The check allows a squared-length error below EPSILON.
            if (!axis.IsNormalized)
            {
                throw new ArgumentException("Axis argument must be a normalized vector");
            }

            // Rodrigues' rotation formula
            float cosA = (float)Math.Cos(angle);
            float sinA = (float)Math.Sin(angle);
            // oneMinusCos is 1 - cos(angle), the weight applied to the component along the axis.
            float oneMinusCos = 1f - cosA;
            // axisDot holds the dot product of axis and this vector, its projection on the
            // axis.
            float axisDot = axis.Dot(this);
            // This is axis cross v, in that order. Reversing it turns the rotation the other way.
            var crossProdVec = axis.Cross(this);

            // For example, (1, 0, 0) about (0, 0, 1) by pi/2: cos is 0, sin is 1, the dot is 0 and
            // the cross is (0, 1, 0), giving about (0, 1, 0).
            float newX = x * cosA + crossProdVec.x * sinA + axis.x * axisDot * oneMinusCos;
            float newY = y * cosA + crossProdVec.y * sinA + axis.y * axisDot * oneMinusCos;
            float newZ = z * cosA + crossProdVec.z * sinA + axis.z * axisDot * oneMinusCos;

            return new SOLLAVOVector3(newX, newY, newZ);
        }

        public override bool Equals(object that)
        {
            SOLLAVOVector3 thatVector3 = that as SOLLAVOVector3;
            // Exact float comparison with no EPSILON.
            return thatVector3 != null && thatVector3.x == x && thatVector3.y == y && thatVector3.z == z;
        }

        public override int GetHashCode()
        {
            // The hash follows the components, so it changes if a component is set. Don't mutate
            // a vector used as a dictionary key. Both zeros hash alike, as they compare equal.
            return HashCode.Combine(x, y, z);
        }

        public override string ToString()
        {
            return $"({x}, {y}, {z})";
        }

        /// <summary>
        /// Compared with the squared length in IsNormalized but with the length itself in
        /// Normalize.
        /// </summary>
        private static readonly float EPSILON = 1e-05f;
    }
}
