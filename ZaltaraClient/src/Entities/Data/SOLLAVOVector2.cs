using System;

namespace Zaltara.Client.Entities.Data
{
    /// <summary>
    /// Represents a two-dimensional vector with float precision. Useful for measuring positions, general vector math, and so on.
    /// </summary>
    /// <remarks>
    /// The class is also supposed to be immutable but that can't be enforced since most C# classes contain at least one setter. Please consider
    /// it immutable and avoid modifying values. The core netcode for ElneRenServer is already tangled with Vec2 internally and there isn't a
    /// good proposal yet for revamping it.
    /// </remarks>
    public class SOLLAVOVector2
    {
        /// <summary>
        /// Mutable through X and Y, but every operator and method here returns a new instance and
        /// leaves both operands unchanged.
        /// </summary>
        protected float x;
        protected float y;

        public static SOLLAVOVector2 Empty()
        {
            // Returns a new instance on each call, so changing one empty vector never affects
            // another.
            return new SOLLAVOVector2(0, 0);
        }

        /// <summary>
        /// Creates a new Vec2 object.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        public SOLLAVOVector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Copies the components. A null argument throws NullReferenceException.
        /// </summary>
        public SOLLAVOVector2(SOLLAVOVector2 vec2)
        {
            this.x = vec2.x;
            this.y = vec2.y;
        }

        public float X { get => x; set => x = value; }
        public float Y { get => y; set => y = value; }
        /// <summary>
        /// The squared length avoids the square root. IsNormalized compares it with 1 within
        /// EPSILON, e.g. (0.6, 0.8) gives 0.36 + 0.64 = 1.
        /// </summary>
        private float LengthSquared => x * x + y * y;

        /// <summary>
        /// Returns the length of the vector, calculated as the square root of the sum of its components squared.
        /// </summary>
        public float Length => (float)Math.Sqrt(LengthSquared);

        /// <summary>
        /// Checks whether the vector has a length of one (1).
        /// </summary>
        public Boolean IsNormalized => Math.Abs(LengthSquared - 1) < EPSILON;

        /// <summary>
        /// Returns the angle of the vector in radians.
        /// The calculation assumes that the vector is 2-dimensional, i.e. (x, y).
        /// </summary>
        public float Angle => (float)Math.Atan2(y, x);

        /// <summary>
        /// Represents the "horizontal" aspect of this vector, calculated as X/Y.
        /// >1 if x is longer, ~1 if they're the same, <1 if x is shorter.
        /// </summary>
        public float Aspect => x / y;

        // OPERATIONS
        public static SOLLAVOVector2 operator +(SOLLAVOVector2 left, SOLLAVOVector2 right)
        {
            return new SOLLAVOVector2(left.x + right.x, left.y + right.y);
        }

        public static SOLLAVOVector2 operator -(SOLLAVOVector2 left, SOLLAVOVector2 right)
        {
            return new SOLLAVOVector2(left.x - right.x, left.y - right.y);
        }

        /// <summary>
        /// Component-wise, not a dot product: (2, 3) * (4, 5) = (8, 15).
        /// </summary>
        public static SOLLAVOVector2 operator *(SOLLAVOVector2 left, SOLLAVOVector2 right)
        {
            return new SOLLAVOVector2(left.x * right.x, left.y * right.y);
        }

        public static SOLLAVOVector2 operator /(SOLLAVOVector2 left, SOLLAVOVector2 right)
        {
            // Any exactly-zero divisor component throws instead of producing the Infinity or NaN
            // that float division would give. Very small non-zero components still pass.
            if (right.x == 0 || right.y == 0)
            {
                throw new DivideByZeroException();
            }
            return new SOLLAVOVector2(left.x / right.x, left.y / right.y);
        }

        /// <summary>
        /// Normalizes the vector to have a length of one (1) The result is returned in a new vector, leaving the original untouched.
        /// </summary>
        /// <returns>Vec2 object with normalized X and Y</returns>
        public SOLLAVOVector2 Normalize()
        {
            float length = Length;

            // Near-zero vectors give (0, 0) rather than NaN components, so the result is not
            // normalized in that case.
            if (length < EPSILON)
                return new SOLLAVOVector2(0, 0);
            else
                return new SOLLAVOVector2(x / length, y / length);
        }

        /// <summary>
        /// Returns the dot product of this vector and another vector.
        /// The dot product can be used as a rough measure of how parallel two vectors are to each other.
        /// </summary>
        public float Dot(SOLLAVOVector2 vec)
        {
            // Null arguments throw ArgumentException, not ArgumentNullException, here and in the
            // other vector methods.
            if (vec == null)
            {
                throw new ArgumentException("Vector argument cannot be null");
            }

            return x * vec.x + y * vec.y;
        }

        /// <summary>
        /// Returns the distance between this vector and another vector.
        /// </summary>
        public float DistanceTo(SOLLAVOVector2 vec)
        {
            if (vec == null)
            {
                throw new ArgumentException("Vector argument cannot be null");
            }

            float diffX = x - vec.x;
            float diffY = y - vec.y;

            // For example, (0, 0) to (3, 4) gives sqrt(9 + 16) = 5.
            return (float)Math.Sqrt(diffX * diffX + diffY * diffY);
        }

        /// <summary>
        /// Returns the squared distance between this vector and another vector. In other words, that's the distanceTo() algorithm without the square root operation included.
        /// Useful if you don't need to know the exact distance between two vectors, but relative distances. For example, you have three vector and want to know which one is closer to a certain fourth vector.
        /// </summary>
        public float DistanceSquaredTo(SOLLAVOVector2 vec)
        {
            if (vec == null)
            {
                throw new ArgumentException("Vector argument cannot be null");
            }

            float diffX = x - vec.x;
            float diffY = y - vec.y;

            // The same example gives 25. Ordering by this value matches ordering by distance.
            return diffX * diffX + diffY * diffY;
        }

        /// <summary>
        /// Returns the resulting vector derived from the absolute values of this vector's components.
        /// </summary>
        public SOLLAVOVector2 Abs()
        {
            return new SOLLAVOVector2(Math.Abs(x), Math.Abs(y));
        }

        /// <summary>
        /// Computes and returns the minimum values for each component between this vector and an other vector.
        /// For example, you can quickly compute the ground position under two entities using the Y coordinate of both vectors and then take the smaller value.
        /// </summary>
        public SOLLAVOVector2 Min(SOLLAVOVector2 vec)
        {
            if (vec == null)
            {
                throw new ArgumentException("Vector argument cannot be null");
            }

            return new SOLLAVOVector2(Math.Min(x, vec.x), Math.Min(y, vec.y));
        }

        /// <summary>
        /// Computes and returns the maximum values for each component between this vector and an other vector.
        /// </summary>
        public SOLLAVOVector2 Max(SOLLAVOVector2 vec)
        {
            if (vec == null)
            {
                throw new ArgumentException("Vector argument cannot be null");
            }

            return new SOLLAVOVector2(Math.Max(x, vec.x), Math.Max(y, vec.y));
        }

        /// <summary>
        /// Computes a new vector by taking the greatest integer that is less than or equal to the components of this vector.
        /// </summary>
        public SOLLAVOVector2 Floor()
        {
            // Floor goes toward negative infinity: (-1.5, 1.5) becomes (-2, 1).
            return new SOLLAVOVector2((float)Math.Floor(x), (float)Math.Floor(y));
        }

        /// <summary>
        /// Returns a new vector whose components are rounded up to the smallest integer that is greater than or equal to the components of this vector.
        /// </summary>
        public SOLLAVOVector2 Ceil()
        {
            return new SOLLAVOVector2((float)Math.Ceiling(x), (float)Math.Ceiling(y));
        }

        /// <summary>
        /// Returns a new vector whose components are rounded up to the nearest integer.
        /// </summary>
        public SOLLAVOVector2 Round()
        {
            // Math.Round rounds halves to even by default: 2.5 becomes 2 and 3.5 becomes 4.
            return new SOLLAVOVector2((float)Math.Round(x), (float)Math.Round(y));
        }

        /// <summary>
        /// Returns the result of the linear interpolation between the current vector and the passed one using a custom weight.
        /// For example, a lerp() call with a weight of 0 would return a copy of this vector but the same call with a weight of 1 would return a copy of the passed vector. A lerp call with a weight of 0.5 would return a vector right in the middle between this vector and the passed one.
        /// </summary>
        public SOLLAVOVector2 Lerp(SOLLAVOVector2 vec, float weight)
        {
            if (vec == null)
            {
                throw new ArgumentException("Vector argument cannot be null");
            }

            // Weight is not clamped, so values outside 0..1 extrapolate. (0, 0) toward (10, 0) at
            // 0.25 gives (2.5, 0), and at 2 gives (20, 0).
            return new SOLLAVOVector2(x + (vec.x - x) * weight, y + (vec.y - y) * weight);
        }

        /// <summary>
        /// Returns the 2-dimensional cross product of this and an other vector. The result is a scalar.
        /// </summary>
        public float Cross(SOLLAVOVector2 vec)
        {
            if(vec == null)
            {
                throw new ArgumentException("Vector argument cannot be null");
            }

            // Positive when vec lies counterclockwise from this vector: (1, 0) cross (0, 1) = 1.
            // Parallel vectors give 0.
            return (x * vec.y) - (y * vec.x);
        }

        /// <summary>
        /// Returns the current vector rotated by a certain angle.
        /// </summary>
        public SOLLAVOVector2 Rotate(float angle)
        {
            float cosA = (float)Math.Cos(angle);
            float sinA = (float)Math.Sin(angle);

            // The angle is in radians and turns counterclockwise for positive values in a y-up
            // frame. (1, 0) by pi/2 gives about (0, 1), with float residue in x.
            return new SOLLAVOVector2(x * cosA - y * sinA, x * sinA + y * cosA);
        }

        public override bool Equals(object that)
        {
            SOLLAVOVector2 thatVector2 = that as SOLLAVOVector2;
            // Exact float comparison with no EPSILON, so values reached by different arithmetic
            // may compare unequal.
            return thatVector2 != null && thatVector2.x == x && thatVector2.y == y;
        }

        public override int GetHashCode()
        {
            // The hash follows the components, so it changes if X or Y is set. Don't mutate a
            // vector used as a dictionary key. Both zeros hash alike, as they compare equal.
            return HashCode.Combine(x, y);
        }

        public override string ToString()
        {
            return $"({x}, {y})";
        }

        /// <summary>
        /// Compared with the squared length in IsNormalized but with the length itself in
        /// Normalize.
        /// </summary>
        private static readonly float EPSILON = 1e-05f;
    }
}
