/*
 * Holds a fixed pair of 3D corner points that bound a map area. The constructor throws
 * ArgumentException if either corner is null, and the two read-only properties return the stored
 * values unchanged.
 */
using System;
using Zaltara.Client.Entities.Data;

namespace Zaltara.Client.Requests.MMO
{
    public class MapLimits
    {
        /// <summary>
        /// Both fields are set only in the constructor, so a MapLimits never changes after it is
        /// created.
        /// </summary>
        private readonly Vec3D lowerLimit;
        private readonly Vec3D higherLimit;

        public MapLimits (Vec3D lowerLimit, Vec3D higherLimit)
        {
            if (lowerLimit == null || higherLimit == null)
            {
                throw new ArgumentException("Map limits arguments must be both non null!");
            }
			
            this.lowerLimit = lowerLimit;
            this.higherLimit = higherLimit;
        }

        public Vec3D LowerLimit
        {
            get
            {
                return lowerLimit;
            }
        }

        public Vec3D HigherLimit
        {
            get
            {
                return higherLimit;
            }
        }
    }
}
