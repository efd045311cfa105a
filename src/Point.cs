using System;
using System.Drawing;
using System.Linq;

namespace Libs
{
    /// <summary>
    /// Represents a 2D point with coordinates x and y.
    /// </summary>
    public struct Point : IEquatable<Point>
    {
        public int x;
        public int y;

        /// <summary>
        /// Initializes a new instance of the Point class with the specified x and y coordinates.
        /// </summary>
        /// <param name="x">The x-coordinate of the point.</param>
        /// <param name="y">The y-coordinate of the point.</param>
        public Point(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Calculates the squared distance between this point and another point.
        /// </summary>
        /// <param name="p">The other point to calculate the distance to.</param>
        /// <returns>The squared distance between the points.</returns>
        public double Dist2(Point p)
        {
            double dx2 = (this.x - p.x);
            double dy2 = (this.y - p.y);
            // Squaring happens in double. From (0,0) to (3,4) this gives 25.
            return dx2 * dx2 + dy2 * dy2;
        }

        /// <summary>
        /// Calculates the distance between this point and another point.
        /// </summary>
        /// <param name="p">The other point to calculate the distance to.</param>
        /// <returns>The distance between the points.</returns>
        public double CalcDist(Point p)
        {
            // The result is rounded to three decimals, so (0,0) to (1,1) gives 1.414.
            return Math.Round(Math.Sqrt(Dist2(p)), 3);
        }

        /// <summary>
        /// Exports the current Point object to a new Point object.
        /// </summary>
        /// <returns>A new Point object with the same x and y coordinates as the current Point object.</returns>
        public System.Drawing.Point Export()
        {
            return new System.Drawing.Point(this.x, this.y);
        }

        public string ToStr()
        {
            return string.Format("({0}, {1})", x, y);
        }

        public Point MidPoint(Point other)
        {
            // Integer division truncates toward zero: x values 1 and 2 give 1, and -3 and 0 give
            // -1.
            int x = (this.x + other.x) / 2;
            int y = (this.y + other.y) / 2;
            return new Point(x, y);
        }

        public bool Equals(Point other)
        {
            if (this.x != other.x) return false;
            if (this.y != other.y) return false;
            return true;
        }

        /// <summary>
        /// Calculates the relative degree between this point and another point.
        /// </summary>
        /// <param name="other">The other point to calculate the relative degree from.</param>
        /// <returns>The relative degree between the two points.</returns>
        public double CalculateRelativeDegree(Point other)
        {
            double dy = other.y - this.y;
            double dx = other.x - this.x;
            // Atan2 gives (-180, 180], so negatives move up by 360; from (0,0) to (0,-1) gives
            // -90, returned as 270. Equal points give 0.
            double angle = Math.Atan2(dy, dx) * 180 / Math.PI;
            if (angle < 0) angle += 360;
            // A value just under 360, such as 359.999, rounds to 360, so 360 can be returned.
            return Math.Round(angle, 2);
        }
    }
}
