using System;

namespace Garlelio
{
    /// <summary>
    /// The step of an exchange that failed, as LastErrorChild tells it.
    /// </summary>
    public enum LinkProcI_ErrorChild
    {
        None = 0,
        Channel = 1,
        Send = 2,
        Receive = 3
    }

    /// <summary>
    /// What a client is doing when Progress is called.
    /// </summary>
    public enum LinkProcI_ModeProgress
    {
        Send = 0,
        Receive = 1
    }

    /// <summary>
    /// Raised by LinkProcI and its clients when exceptions are on.
    /// </summary>
    public class LinkProcI_Exception : Exception
    {
        public LinkProcI_Exception(string str)
            : base(str) { }

        public LinkProcI_Exception() { }
    }
}
