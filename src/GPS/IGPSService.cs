namespace MelbeMex.Sys.GPS
{
    /// <summary>
    /// Provides access to the implementing GPS device.
    /// </summary>
    public interface IGPSService
    {
        /// <summary>
        /// Gets the processed.
        /// </summary>
        /// <value>The processed.</value>
        IGPSProcessed Processed { get; }

        /// <summary>
        /// Gets the raw.
        /// </summary>
        /// <value>The raw.</value>
        IGPSRaw Raw { get; }
    }
}
