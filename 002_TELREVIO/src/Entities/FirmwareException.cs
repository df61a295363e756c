namespace TELREVIO.Entities
{
    /// <summary>
    /// A failure reported by the blade's bootloader while its firmware or logo is updated; the
    /// message says what went wrong and is shown to the user.
    /// </summary>
    public class FirmwareException : System.Exception
    {
        public FirmwareException(string message)
            : base(message)
        {
        }
    }
}
