using System;
using System.IO;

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

    public partial class LinkProcI_LicenseInfo
    {
        /// <summary>
        /// Keeps its own copy of the runtime's licence block, freed by Dispose.
        /// </summary>
        private unsafe void I(void* i)
        {
            if (i != null)
            {
                tlic = (TLICENSE_LP_INFO*)Module1.@new((uint)sizeof(TLICENSE_LP_INFO));
                *tlic = *(TLICENSE_LP_INFO*)i;
            }
        }
    }

    public partial class LinkProcI_Client
    {
        /// <summary>
        /// Sends what is left of _in to the server, writes at most maxsizercv bytes of its reply to
        /// _out and returns the server's result, or -1 when the exchange fails.
        /// </summary>
        private unsafe int Comm(Stream _in, Stream _out, int maxsizercv)
        {
            var data = new MemoryStream();
            _in.CopyTo(data);
            byte[] reply;
            int result, child;
            if (!Module1.LP_cli_comm(hClient, data.ToArray(), maxsizercv, out reply, out result, out child))
            {
                _error = (int)Module1.GetLastError();
                _errorchild = (LinkProcI_ErrorChild)child;
                if (exception)
                {
                    throw new LinkProcI_Exception("Link failed at " + _errorchild.ToString() + " with error code:" + _error.ToString());
                }
                return result;
            }
            _out.Write(reply, 0, reply.Length);
            return result;
        }
    }
}
