namespace TELREVIO.Manager.Structure
{
    /// <summary>
    /// A two-way direction with only two values, Down and Up.
    /// </summary>
    public enum Direction
    {
        Down,
        Up,
    }
}
