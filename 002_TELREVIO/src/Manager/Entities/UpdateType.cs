namespace TELREVIO.Manager.Entities
{
    /// <summary>
    /// What a firmware update writes: the firmware (system), the logo, or both (backup).
    /// </summary>
    public enum UpdateType
    {
        System,
        Logo,
        Backup
    }
}
