/*
 * Pairs an FTP reply code and text with a natively allocated reply record, which Reserved exposes.
 * The constructor fills both the managed fields and the record. Dispose frees the record's text
 * and then the record, after which Reserved returns null. The static instances are shared, so
 * disposing one affects every user.
 */
namespace Garlelio.FtpServer
{
  using System;
  using System.Runtime.InteropServices;

  public partial class Status : IDisposable
  {
    private int _code;
    private string _error;

    /// <summary>
    /// A reply for the engine: code and text are what the FTP client receives.
    /// </summary>
    public unsafe Status(int code, string text)
    {
      this._code = code;
      this._error = text;
      _reply = (_ftp_error_return*)Module1.@new((uint)sizeof(_ftp_error_return));
      _reply->code = code;
      _reply->text = Module1.cs(text);
    }
    
    public string Error
    {
      get
      {
        return this._error;
      }
    }
    
    public ValueType Code
    {
      get
      {
        // Returns the int boxed, so callers must unbox it to int.
        return this._code;
      }
    }

    public static Status NotImplemented = new Status(502, "Function not implemented");
    public static Status Denied = new Status(550, "Access Denied");
    public static Status SuccessCommand = new Status(200, "Command okay.");
    public static Status SuccessTransfert = new Status(226, "Transfer complete. Closing data connection.");
    public static Status Default = new Status(0, null);

    unsafe _ftp_error_return* _reply;
    private unsafe void FreeReply()
    {Module1.freecs(_reply->text);
      Module1.delete(_reply);
      _reply = null;
    }
    public unsafe _ftp_error_return* Reserved() {return _reply;}

    protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      // FreeReply nulls _reply, so this check makes a repeated Dispose do nothing.
      if (disposing && _reply != null)
      {
        this.FreeReply();
      }
    }
    
    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
