using System;

namespace MelbeMex.Sys.Math
{
    /// <summary>
    /// Provides an interface for comparing if two points are close to
    /// each other.
    /// </summary>
    public interface IIsCloseProvider
    {
        /// <summary>
        /// Implementations define what distance counts as close.
        /// </summary>
        bool IsClose(Point2D a, Point2D b);
    }
}
