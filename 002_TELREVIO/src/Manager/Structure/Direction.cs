namespace TELREVIO.Manager.Structure
{
    /// <summary>
    /// A two-way direction: Down and Up, which a blade reports as turning left and right.
    /// </summary>
    public enum Direction
    {
        Down,
        Up,
        LEFT = Down,
        RIGHT = Up,
    }
}
