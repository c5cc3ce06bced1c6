using System;

namespace MelbeMex.Sys.GPS
{
    /// <summary>
    /// Raised with a raw GPS string as it was received.
    /// </summary>
    public delegate void GPSRawValueChanged(object sender, string value);

    /// <summary>
    /// Raised with the shared position object after it has been updated.
    /// </summary>
    public delegate void GPSValueChanged(object sender, GPRMCPosition position);

    /// <summary>
    /// Raised when reading or parsing GPS data fails.
    /// </summary>
    public delegate void ErrorCallbackDelegate(object sender, string message, Exception ex);
}
