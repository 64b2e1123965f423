/*
 * Gives read-only access to an authorisation block supplied as a raw pointer. The constructor
 * copies the block into memory of its own. Each property then reads either a flag byte or a 32-bit
 * integer at a fixed byte offset in that copy. While no copy is held, because the pointer given
 * was null or after disposal, flags read false and limits read -1.
 */
namespace Garlelio.FtpServer
{
  using System;
  using System.Runtime.InteropServices;

  public partial class LicenseInfo : IDisposable
  {   unsafe TFTPS_AUTHORIZATION* tlic; public unsafe LicenseInfo(void * i) {tlic = null; I(i);}
    /// <summary>
    /// Keeps its own copy of the engine's authorisation block; null leaves the defaults.
    /// </summary>
    unsafe void I(void* i) { if (i != null) {
        // Allocates exactly sizeof(TFTPS_AUTHORIZATION) bytes and copies the whole block into
        // them, so the caller's pointer isn't kept after construction.
        tlic = (TFTPS_AUTHORIZATION*)Module1.@new((uint)sizeof(TFTPS_AUTHORIZATION));
        Module1.memcpy(tlic, i, (uint)sizeof(TFTPS_AUTHORIZATION));}}
    /// <summary>
    /// Frees the copy and nulls the pointer, so the getters fall back to their defaults instead of
    /// reading freed memory.
    /// </summary>
    unsafe void ju() { Module1.delete((void*)tlic); tlic = null;}
    public unsafe  bool Log { [return: MarshalAs(UnmanagedType.U1)] get {
        // Any nonzero byte counts as true, so a stored 0x01 and a stored 0xFF both give true.
        if (tlic != null) {return *((byte*)tlic + 32) != 0;
        }else {return false;}}}
      public unsafe bool Login { [return: MarshalAs(UnmanagedType.U1)] get {
        if (tlic != null) {return *((byte*)tlic + 9) != 0;
        }else {return false;}}}
      public unsafe bool MultipleStringWelcomeConnect { [return: MarshalAs(UnmanagedType.U1)] get { if (tlic != null) {return *((byte*)tlic + 34) != 0;
        } else {return false;}}}
      public unsafe bool MultipleStringWelcomeLogin { [return: MarshalAs(UnmanagedType.U1)] get { if (tlic != null) {return *((byte*)tlic + 35) != 0;
        } else {return false;}}}
      public unsafe int MaxConnection { get {
        // Reads four bytes starting at offset 16 as an int. The fallback here is -1, unlike the
        // false returned by the flag getters.
        if (tlic != null) {return *(int*)((byte*)tlic + 16);
        } else {return -1;}}}
      public unsafe int MaxReceiveKb { get { if (tlic != null) {return *(int*)((byte*)tlic + 24);
        } else {return -1;}}}
      public unsafe int MaxSendKb { get {
        // The send limit sits at offset 20, before the receive limit at offset 24.
        if (tlic != null) {return *(int*)((byte*)tlic + 20);
        }else {return -1;}}}
      public unsafe bool CreateDirectory { [return: MarshalAs(UnmanagedType.U1)] get {
        if (tlic != null) {return *((byte*)tlic + 5) != 0;
        }else {return false;}}}
      public unsafe bool DeleteDirectory { [return: MarshalAs(UnmanagedType.U1)] get {
        if (tlic != null) {return *((byte*)tlic + 6) != 0;
        }else {return false;}}}
      public unsafe bool DeleteFile { [return: MarshalAs(UnmanagedType.U1)] get {
        if (tlic != null) {return *((byte*)tlic + 7) != 0;
        }else {return false;}}}
      public unsafe bool Write { [return: MarshalAs(UnmanagedType.U1)] get {
        if (tlic != null) {return *((byte*)tlic + 4) != 0;
        }else {return false;}}}
      public unsafe bool SupportDirectory { [return: MarshalAs(UnmanagedType.U1)] get {
        if (tlic != null) {return *((byte*)tlic + 8) != 0;
        }else {return false;}}}
      public unsafe bool WANAccess { [return: MarshalAs(UnmanagedType.U1)] get {
        if (tlic != null) {return *((byte*)tlic + 33) != 0;
        }else {return false;}}}
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
    {
      // Only the Dispose() path frees the copy; a call with false releases nothing.
      if (A_0)
      {
        this.ju();
      }
    }
    
    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
