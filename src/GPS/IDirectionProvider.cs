using System;

namespace MelbeMex.Sys.GPS
{
    /// <summary>
    /// Provides GPS direction updates to subscribed consumers.
    /// </summary>
    public interface IDirectionProvider
    {
        /// <summary>
        /// Gets the direction in degrees.
        /// </summary>
        /// <value>The direction degrees.</value>
        double DirectionDegrees { get; }

        /// <summary>
        /// Gets the speed in km/s.
        /// </summary>
        /// <value>The speed KMS.</value>
        double SpeedKms { get; }

        /// <summary>
        /// Gets the speed in knots.
        /// </summary>
        /// <value>The speed knots.</value>
        double SpeedKnots { get; }

        /// <summary>
        /// Event handler called when the direction has been updated.
        /// </summary>
        event EventHandler DirectionChanged;
    }
}
