namespace TELREVIO.Manager.Entities
{
    /// <summary>
    /// Where the firmware image comes from: the platform's own image, or a file the user chooses.
    /// </summary>
    public enum FirmwareType
    {
        Default,
        Custom
    }
}
