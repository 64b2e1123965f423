using System;
using System.IO;
using Garlelio;

/// <summary>
/// Callbacks that the LinkProcI channel calls with the handle (Ptr) of a server or a client.
/// </summary>
internal partial class Module1
{
    /// <summary>
    /// A request that reached a server: its TriggerCommand reads vin and writes the reply, which
    /// goes back in vout.
    /// </summary>
    internal static unsafe int pCommand(IntPtr server, int ID, byte[] vin, out byte[] vout)
    {
        var s = (LinkProcI_Server)GetObjectfromvoidptr(server.ToPointer());
        var output = new MemoryStream();
        int result = s.TriggerCommand(ID, vin.Length, new MemoryStream(vin, false), output);
        vout = output.ToArray();
        return result;
    }

    internal static unsafe void pProgress(IntPtr client, int mode, int permile)
    {
        ((LinkProcI_Client)GetObjectfromvoidptr(client.ToPointer())).Progress((LinkProcI_ModeProgress)mode, permile);
    }
}
