/*
 * Carries one create request: the constructor takes a remote-access object plus the create
 * disposition, attributes, options, share and access modes, an extended-attribute length and a
 * disk parameter, and exposes them through get-only properties. Two values, o_ModeCreated and
 * ParamFile, have setters and stay at their defaults until something assigns them. Dispose() runs
 * Dispose(true), which disposes Param, and then suppresses finalization.
 */
namespace Garlelio.Disk.FileSystem.HandlerV1
{
	using System.Runtime.InteropServices;
	using System.IO;
	using Garlelio.Disk;

	public class TCreateFile : TB, System.IDisposable
	{
		private bool _out_targetdir; 
		private TModeCreated _in_modecreated; 
		private FileMode _out_CreateDisposition; 
		private uint _out_FileAttributes; 
		private uint _out_Options; 
		private FileShare _out_ShareAccess; 
		private FileAccess _out_DesiredAccess; 
		private uint _out_eaLength; 
		private bool _in_section;
		private uint _flagfile;

		private object _out_paramdisk; 
		private object _in_paramfile;
		
		/// <summary>
		/// Stores each argument as given, without checks; the matching properties have getters
		/// only, so these values stay fixed for the object's lifetime.
		/// </summary>
		public TCreateFile(TRemoteAccess remote,
		                   [MarshalAs(UnmanagedType.U1)] bool out_targetdir, 
		                   FileMode out_CreateDisposition, 
		                   uint out_FileAttributes, 
		                   uint out_Options, 
		                   FileShare out_ShareAccess, 
		                   FileAccess out_DesiredAccess, 
		                   uint out_eaLength, 
		                   object out_paramdisk) : base(remote, null)
		{
			_out_targetdir = out_targetdir;
			_out_CreateDisposition = out_CreateDisposition;
			_out_FileAttributes = out_FileAttributes;
			_out_Options = out_Options;
			_out_ShareAccess = out_ShareAccess;
			_out_eaLength = out_eaLength;
			_out_DesiredAccess = out_DesiredAccess;
			_out_paramdisk = out_paramdisk;
			// The base gets a null TParam, and Param is then replaced by one wrapping
			// out_paramdisk. DisposeParam disposes that object if it implements IDisposable.
			this.Param = new TParam(out_paramdisk, null);
		}

		public bool TargetDir
		{
			[return: MarshalAs(UnmanagedType.U1)] 
			get
			{
				return this._out_targetdir;
			}
		}

		/// <summary>
		/// Holds default(TModeCreated) until assigned; unlike the constructor values, this one can
		/// be written from outside.
		/// </summary>
		public TModeCreated o_ModeCreated
		{
			get
			{
				return this._in_modecreated;
			}
			set
			{
				this._in_modecreated = value;
			}
		}

		public FileMode CreateDisposition
		{
			get
			{
				return this._out_CreateDisposition;
			}
		}

		public FileAccess DesiredAccess
		{
			get
			{
				return this._out_DesiredAccess;
			}
		}

		public FileShare ShareAccess
		{
			get
			{
				return this._out_ShareAccess;
			}
		}

		public uint t_FileAttributes
		{
			get
			{
				return this._out_FileAttributes;
			}
		}

		public uint t_Options
		{
			get
			{
				return this._out_Options;
			}
		}

		public uint EaLength
		{
			get
			{
				return this._out_eaLength;
			}
		}


		public object ParamDisk
		{
			get
			{
				return this._out_paramdisk;
			}
		}

		/// <summary>
		/// Null until assigned, and separate from ParamDisk, which is fixed at construction.
		/// </summary>
		public object ParamFile
		{
			get
			{
				return this._in_paramfile;
			}
			set
			{
				this._in_paramfile = value;
			}
		}
		
		
		private void DisposeParam()
		{
			System.IDisposable disposable = this.Param as System.IDisposable;
			if (disposable != null)
			{
				disposable.Dispose();
			}

		}
		
		/// <summary>
		/// Param is not cleared after disposal, so a second Dispose() disposes it again.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.DisposeParam();
			}
			else
			{
				// Nothing to release: the base finalizer does nothing and may not be called here.
			}
		}
		
		/// <summary>
		/// Hides rather than overrides the base Dispose: a call through a TB-typed reference runs
		/// the base version, while a call through IDisposable reaches this one because the class
		/// lists that interface itself.
		/// </summary>
		public new void Dispose()
		{
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}
		
	}
	
	

}
