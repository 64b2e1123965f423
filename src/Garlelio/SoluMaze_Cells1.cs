namespace Garlelio
{
    /// <summary>
    /// A map cell, with the engine's values (SOLUMAZE_CELLS): slmaze is open, slwall is closed,
    /// slerror answers a cell that cannot be read.
    /// </summary>
    public enum SoluMaze_Cells1
    {
        slerror = -1,
        slmaze = 0,
        slwall = 1
    }
}
