using System;

namespace MelbeMex.Sys.GPS
{
    /// <summary>
    /// Provides GPS position updates to subscribed consumers.
    /// </summary>
    public interface ILatLongProvider
    {
        /// <summary>
        /// Gets the latitude.
        /// </summary>
        /// <value>The latitude.</value>
        double Latitude { get; }

        /// <summary>
        /// Gets the longitude.
        /// </summary>
        /// <value>The longitude.</value>
        double Longitude { get; }

        /// <summary>
        /// Event handler called when the location has been updated.
        /// </summary>
        event EventHandler LocationChanged;
    }
}
