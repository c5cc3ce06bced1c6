namespace MelbeMex.Sys.GPS
{
    /// <summary>
    /// Provides notification of received $GPRMC messages.
    /// </summary>
    public interface IGPSProcessed
    {
        /// <summary>
        /// Gets the position.
        /// </summary>
        /// <value>The position.</value>
        GPRMCPosition Position { get; }

        /// <summary>
        /// Event raised when a new AVL position has been received.
        /// </summary>
        event GPSValueChanged GPRMCReceived;

        /// <summary>
        /// Event raised when the validity has changed.
        /// </summary>
        event GPSValueChanged ValidChanged;

        
    }
}
