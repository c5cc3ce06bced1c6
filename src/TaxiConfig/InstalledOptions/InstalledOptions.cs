namespace MelbeMex.Sys.TaxiConfig.InstalledOptions
{
    /// <summary>
    /// The optional parts a site may have installed; the value is the stored OptionID.
    /// </summary>
    public enum InstalledOptions
    {
        GPS = 1,
        Email = 2,
        Storage = 3
    }
}
