using System;
using System.Runtime.InteropServices;

namespace Garlelio
{
  public partial class LinkProcI_LicenseInfo : IDisposable
  {

    private unsafe TLICENSE_LP_INFO* tlic;

    public unsafe LinkProcI_LicenseInfo(void* i)
    {
        tlic = null;
        I(i);
    }

    private unsafe void FreeInfo()
    {
        Module1.delete((void*)tlic);
        // Nulling the pointer means a later call passes null rather than the freed address.
        tlic = null;
    }

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            FreeInfo();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
  }
}
