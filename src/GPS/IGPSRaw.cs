namespace MelbeMex.Sys.GPS
{
    /// <summary>
    /// Provides notifications when new GPS strings are received
    /// </summary>
    public interface IGPSRaw
    {
        /// <summary>
        /// Event raised when the raw GPS string is recevied by the device.
        /// </summary>
        event GPSRawValueChanged RawValue;

        /// <summary>
        /// Event raised when raw NMEA data has been recevied by the device
        /// </summary>
        event GPSRawValueChanged NMEARawValue;

        /// <summary>
        /// Event raised when raw $GPRMC messages have been received by the device
        /// </summary>
        event GPSRawValueChanged GPRMCRawValue;

        /// <summary>
        /// Event raised when the raw $GPZDA string is received by the device.
        /// </summary>
        event GPSRawValueChanged GPZDARawValue;

        /// <summary>
        /// Event raised when the raw $GPGGA string is received by the device.
        /// </summary>
        event GPSRawValueChanged GPGGARawValue;
    }
}
