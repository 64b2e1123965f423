namespace Garlelio
{
    /// <summary>
    /// How a resource control paces a solve: after every 'coef' cells (each cell when coef is
    /// 0 or less) the engine sleeps a millisecond (slsleep), yields its thread (slyield) or
    /// goes on at once (slnowait).
    /// </summary>
    public enum SoluMaze_Wait
    {
        slnowait = 0,
        slsleep = 1,
        slyield = 2
    }
}
