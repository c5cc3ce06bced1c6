using System;

namespace MelbeMex.Sys.Math
{
    /// <summary>
    /// Provices an interface for enumurating through Point2D's
    /// </summary>
    public interface IPoint2DProvider
    {
        /// <summary>
        /// Indexed access to points, valid for indexes 0 to Count - 1.
        /// </summary>
        Point2D this[int index] { get; }
        int Count { get; }
    }
}
