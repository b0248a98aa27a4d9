/*
 * Small angle and geometry helpers.
 */
using Godot;

namespace PetKar.Util 
{ 
    public static class MathUtil
    {
        /// <summary>
        /// Adds one full turn only once, so inputs from -2π to 0 map into 0 to 2π; for example,
        /// -π/2 becomes 3π/2.
        /// </summary>
        public static float PositiveAngleRad( float a )
        {
            if ( a < 0 )
                a += 2.0f * Mathf.Pi;
            return a;
        }

        public static float PositiveAngleDeg( float a )
        {
            if ( a < 0 )
                a += 360;
            return a;
        }

        /// <summary>
        /// Projects p onto the line through sa and sb as a fraction t of the segment and clamps t
        /// to the ends. For sa=(0,0,0), sb=(2,0,0) and p=(1,5,0), t is 0.5 and the result is
        /// (1,0,0). Equal endpoints return early, avoiding a division by zero.
        /// </summary>
        public static Godot.Vector3 ClosestPointOnSegmentToPoint( Godot.Vector3 sa, Godot.Vector3 sb, Godot.Vector3 p )
        {
            if ( sa == sb )
                return sa;

            var a = p - sa;
            var b = sb - sa;
            float t = a.Dot( b ) / b.LengthSquared();
            if ( t <= 0 )
                return sa;
            if ( t >= 1 )
                return sb;

            return sa + t * b;
        }
    }
}
