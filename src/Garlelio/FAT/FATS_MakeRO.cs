using System;
using System.IO;

namespace Garlelio.FAT
{
	/// <summary>
	/// Builds a read-only image through a native burn handle tied to HMF.
	/// </summary>
	public class FATS_MakeRO
	{

		IntPtr HMF;
		unsafe void *HBurn;
		bool instream;

		Stream _str;
		bool _exception;
		System.Runtime.InteropServices.GCHandle ggch;
		#region Class properties
		/// <summary>
		/// Define if exception must be raise if operation has some errors
		/// </summary>
		public bool Exception
		{
			get {
				return _exception;
			}
			set {
				_exception = value;
			}
		}
		/// <summary>
		/// GetStream
		/// </summary>
		/// <returns></returns>
		public Stream GetStream()
		{
			return _str;
		}
		#endregion
		#region instance function

		/// <summary>
		/// Closes the current directory level; on failure with Exception set, the native helper
		/// raises the error, otherwise false is returned.
		/// </summary>
		unsafe public bool PopDirectory()
		{
			bool ret = Module1.fFATS_MakeRO_EndDirectory(HMF.ToPointer(),HBurn);
			if ((!ret)&&(_exception))
			{
				Module1.exception_makero(HMF.ToPointer(),HBurn,"Pop Directory");
			}
			return ret;
		}
		#endregion
	}
}
