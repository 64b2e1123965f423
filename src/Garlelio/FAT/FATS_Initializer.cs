/*
 * Loads and unloads the native FATS runtime identified by a service UUID, checks whether it is
 * installed, and shows Win32 message boxes. Each Guid overload converts through GuidToString and
 * delegates to the string form. Every native string made by Module1.cs is freed with FreeHGlobal
 * after the call that uses it.
 */
using System;

namespace Garlelio.FAT
{
	public class FATS_Initializer
	{
		public static IntPtr Init(Guid uuid,uint version,bool loaddefaultiffail,bool natif,bool showexception)
		{
			return Init(GuidToString(uuid), version, loaddefaultiffail, natif, showexception);
		}


		unsafe public static IntPtr Init(string uuid,uint version,bool loaddefaultiffail,bool natif,bool showexception)
		{
			IntPtr ret=IntPtr.Zero;
			// An empty UUID skips loading and returns IntPtr.Zero instead of throwing.
			if (uuid != string.Empty)
			{
				sbyte *_uuid;
				Int32 error;
				void *handle;
				Module1.sapi_natif = natif;
				_uuid =Module1.cs(uuid);
				Module1.sapi_natif = natif;
				handle =Module1.fFATS_Load(_uuid,version,loaddefaultiffail,showexception);
				// The error is read right after the load, before the string is freed, and is used
				// only when the handle is null; code 2 gets the not-installed message.
				error = (Int32)Module1.GetLastError();

				ret = (IntPtr) handle;
	        	if (_uuid != null)
					System.Runtime.InteropServices.Marshal.FreeHGlobal((IntPtr)_uuid);

				if (handle == null)
				{
					string err;
					if (error == 2) err = "Service is not installed";
					else err = String.Format("Runtime Fats initialization has failed with error code:{0}", error);
					throw new FATS_Exception(err);
				}
			}
			return ret;
		}

		unsafe public static bool IsInstalled(string uuid,bool natif,uint version)
		{
			bool ret = false;
			if (uuid != null)
			{
				sbyte *_uuid;
				_uuid = Module1.cs(uuid);
				// Clearing the last error first keeps a stale code from being read after the
				// query.
				Module1.SetLastError(0);
				ret = Module1.MXAS_IsAPIInstalled(natif,_uuid,version);
				Int32 error = Module1.MXAS_GetWin32Error(null);
				if (_uuid != null)
					System.Runtime.InteropServices.Marshal.FreeHGlobal((IntPtr)_uuid);
				// When the API is not installed and the error is 2, the method just returns false;
				// any other error with a false result throws.
				if ((!ret)&&(error != 2))
				{
					throw new FATS_Exception(String.Format("Runtime Fats Detection fat has failed with error code:{0}",error));
				}
			}
			return ret;
		}

		public static bool IsInstalled(Guid uuid,bool natif,uint version)
		{
			return IsInstalled(GuidToString(uuid), natif, version);
		}

		unsafe public static void Done(IntPtr a)
		{
			Module1.fFATS_UnLoad(a.ToPointer());
		}

		unsafe public static void ShowPopupError(IntPtr HWND, string S, string Title)
		{
			sbyte *_S;
			sbyte *_T;
			_S = Module1.cs(S);
			_T = Module1.cs(Title);
			// Style 16 is the Win32 error icon; the sibling methods use 48 for warning and 64 for
			// information.
			Module1.MessageBoxA((HWND__ *)HWND.ToPointer(), _S, _T, 16);
			if (_S != null)System.Runtime.InteropServices.Marshal.FreeHGlobal((IntPtr)_S);
			if (_T != null)System.Runtime.InteropServices.Marshal.FreeHGlobal((IntPtr)_T);
		}
		unsafe public static void ShowPopupWarning(IntPtr HWND, string S, string Title)
		{
			sbyte *_S;
			sbyte *_T;
			_S = Module1.cs(S);
			_T = Module1.cs(Title);
			Module1.MessageBoxA((HWND__ *)HWND.ToPointer(), _S, _T, 48);
			if (_S != null)System.Runtime.InteropServices.Marshal.FreeHGlobal((IntPtr)_S);
			if (_T != null)System.Runtime.InteropServices.Marshal.FreeHGlobal((IntPtr)_T);
		}
		unsafe public static void ShowPopupInformation(IntPtr HWND, string S, string Title)
		{
			sbyte *_S;
			sbyte *_T;
			_S = Module1.cs(S);
			_T = Module1.cs(Title);
			Module1.MessageBoxA((HWND__ *)HWND.ToPointer(), _S, _T, 64);
			if (_S != null)System.Runtime.InteropServices.Marshal.FreeHGlobal((IntPtr)_S);
			if (_T != null)System.Runtime.InteropServices.Marshal.FreeHGlobal((IntPtr)_T);
		}

		public static string GuidToString(Guid uuid)
		{
			// Guid.ToString gives the hyphenated form, so the result looks like {0A1B2C3D-...}, in
			// upper case and wrapped in braces.
			return String.Format("{0}{1}{2}", "{", uuid.ToString().ToUpper(), "}");
		}
	}
}
