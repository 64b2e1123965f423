using System;

namespace Garlelio.Disk.FileSystem
{
    /// <summary>
    /// Thrown by HD.InvokeException while HD.Exception is true.
    /// </summary>
    public class VDFS_Exception : Exception
    {
        public VDFS_Exception(string str)
            : base(str) { }

        public VDFS_Exception() { }
    }
}
