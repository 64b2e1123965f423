using System.IO;

namespace Garlelio
{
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
