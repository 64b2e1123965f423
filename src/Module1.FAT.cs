using System;
using System.Linq;

internal partial class Module1
{
#if CPP_RUNTIME_STARTUP
    /// <summary>
    /// Startup and shutdown state. FixedAddressValueType keeps each field at one fixed address, so
    /// native code can refer to it directly.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static global::e.Progress initProgressC;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int uninitializedFlag;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static global::e.Progress initProgressD;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int initializedFlag;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static global::e.Progress initProgressB;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static bool isDefaultDomain;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static global::e.Progress initProgressA;
    /// <summary>
    /// The per-appdomain exit table's end pointer. It is stored encoded and must be passed through
    /// DecodePointer before use.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe void* lockHandle;
    /// <summary>
    /// The number of AllocateGlobalLock calls not yet matched by FreeGlobalLock.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int lockRefCount;
    /// <summary>
    /// The exit table's capacity, counted in 4-byte slots, not bytes.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;
#endif

    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [System.Security.SecurityCritical]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* DecodePointer(void* _Ptr);
    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Security.SecurityCritical]
    public static extern unsafe void* EncodePointer(void* _Ptr);
    [System.Runtime.InteropServices.DllImport("msvcr100.dll", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    internal static extern unsafe int strcat_s(sbyte* p0, uint p1, sbyte* p2);
    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    internal static extern unsafe uint GetSystemWow64DirectoryA(sbyte* p0, uint p1);
    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    internal static extern unsafe HINSTANCE__* LoadLibraryA(sbyte* p0);
    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint GetSystemDirectoryA(sbyte* p0, uint p1);
    [System.Runtime.InteropServices.DllImport("msvcr100.dll", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int strcpy_s(sbyte* p0, uint p1, sbyte* p2);
    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    internal static extern unsafe int FindClose(void* p0);
    [System.Runtime.InteropServices.DllImport("SHLWAPI.dll", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SHGetValueA(HKEY__* p0, sbyte* p1, sbyte* p2, uint* p3, void* p4, uint* p5);
    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    internal static extern unsafe void* FindFirstFileA(sbyte* p0, _WIN32_FIND_DATAA* p1);
    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    internal static extern unsafe void* FindFirstFileW(char* p0, _WIN32_FIND_DATAW* p1);
    /// <summary>
    /// The fFATS_ and FATS_ entry points are native functions linked into this module. Most take
    /// the engine handle first and, after it, a volume or builder handle.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool fFATS_CloseFile(void* p0, void* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int fFATS_WriteFile(void* p0, void* p1, void* p2, uint p3, uint* p4, _OVERLAPPED* p5);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int fFATS_ReadFile(void* p0, void* p1, void* p2, uint p3, uint* p4, _OVERLAPPED* p5);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool fFATS_FlushFile(void* p0, void* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint fFATS_SetFilePointer(void* p0, void* p1, int p2, int* p3, uint p4);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint fFATS_GetFileSize(void* p0, void* p1, uint* p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool fFATS_GetFileInformationByHandle(void* p0, void* p1, _BY_HANDLE_FILE_INFORMATION* p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool fFATS_SetFileTime(void* p0, void* p1, _FILETIME* p2, _FILETIME* p3, _FILETIME* p4);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* fFATS_CreateFileW(char* p0, uint p1, uint p2, _SECURITY_ATTRIBUTES* p3, uint p4, uint p5, void* p6, void* p7, void* p8);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool fFATS_DeleteFileW(void* p0, void* p1, char* p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool fFATS_GetName(void* p0, char* p1, int p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* NativeAllocate(uint p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool fFATS_FixError(void* p0, TFATS_FIXERROR* p1, int* p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool fFATS_Change1(void* p0, void* p1, TFATS_HEADER* p2, int* p3);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool FATS_FixNbFiles(TFATS_AUTHORIZATION* p0, TFATS_HEADER* p1, int p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool FATS_FixNbRecursionDir(TFATS_AUTHORIZATION* p0, TFATS_HEADER* p1, int p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool fFATS_GetVolumeName(void* p0, void* p1, char* p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool fFATS_MakeRO_Done(void* p0, void* p1, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p2, int* p3);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool fFATS_MakeRO_Data(void* p0, void* p1, char* p2, uint p3, _SYSTEMTIME* p4, TFATS_MAKERO_EMBEDDEDFILE* p5);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool fFATS_MakeRO_BeginDirectory(void* p0, void* p1, uint p2, char* p3, _SYSTEMTIME* p4);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* fFATS_MakeRO_Init(void* p0, TFATS_MAKERO* p1, int* p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool fFATS_Format(void* p0, TFATS_HEADER* p1, int* p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* FATS_OpenLicenseV4(void* p0, void* p1, HWND__* p2, int p3, void* p4, int p5, void* p6, sbyte* p7, void* p8, void* p9, uint* p10, uint* p11);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool fFATS_MoveFileExW(void* p0, void* p1, char* p2, char* p3, uint p4);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int FATS_Fast_IsExists(void* p0, void* p1, char* p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool fFATS_SetFileAttributesW(void* p0, void* p1, char* p2, uint p3);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint fFATS_GetFileAttributesW(void* p0, void* p1, char* p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool FATS_Fast_GetFileSize(void* p0, void* p1, char* p2, uint* p3, uint* p4);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool FATS_Fast_SetFileTime(void* p0, void* p1, char* p2, _FILETIME* p3, TFAT_TIME p4);
    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SystemTimeToFileTime(_SYSTEMTIME* p0, _FILETIME* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool FATS_Fast_GetFileTime(void* p0, void* p1, char* p2, _FILETIME* p3, TFAT_TIME p4);
    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int FileTimeToSystemTime(_FILETIME* p0, _SYSTEMTIME* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool fFATS_RemoveDirectoryW(void* p0, void* p1, char* p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool fFATS_CreateDirectoryW(void* p0, void* p1, char* p2, _SECURITY_ATTRIBUTES* p3);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool fFATS_FindClose(void* p0, void* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe byte fFATS_FindNextFileW(void* p0, void* p1, _WIN32_FIND_DATAW* p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* fFATS_FindFirstFileW(void* p0, void* p1, char* p2, _WIN32_FIND_DATAW* p3);
    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* LocalFree(void* p0);
    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    internal static extern unsafe uint FormatMessageW(uint p0, void* p1, uint p2, uint p3, char* p4, uint p5, sbyte** p6);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* _getFiberPtrId();
    [System.Runtime.InteropServices.DllImport("msvcr100.dll", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    internal static extern void _cexit();
    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);
    [System.Runtime.InteropServices.DllImport("msvcr100.dll", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    internal static extern void abort();
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();
    [System.Runtime.InteropServices.DllImport("msvcr100.dll", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    /// <summary>
    /// Handle of the runtime loader that MXAS_GetHandle hands out; the loader stand-in needs none,
    /// so it stays zero.
    /// </summary>
    internal static System.IntPtr gy;

    internal static unsafe void* MXAS_GetHandle()
    {
        return (void*)gy;
    }

    /// <summary>
    /// The system's text for a Windows error code, as the error messages show it.
    /// </summary>
    internal static string GetError(uint errorwin)
    {
        return new System.ComponentModel.Win32Exception((int)errorwin).Message;
    }

    /// <summary>
    /// The destination capacity is fixed at 32 bytes. strcpy_s fails rather than overflow when the
    /// source does not fit.
    /// </summary>
    internal static unsafe int CopyShortName(d.bu* _Destination, sbyte* _Source)
    {
        return strcpy_s((sbyte*)_Destination, 32, _Source);
    }

    /// <summary>
    /// Destination capacity is 260 bytes. AppendPath must use the same size for the same buffer
    /// type.
    /// </summary>
    internal static unsafe int CopyPath(d.bv* _Destination, sbyte* _Source)
    {
        return strcpy_s((sbyte*)_Destination, 260, _Source);
    }

    /// <summary>
    /// The 260 bytes cover the whole buffer, including the text already in it, not just the part
    /// being added.
    /// </summary>
    internal static unsafe int AppendPath(d.bv* _Destination, sbyte* _Source)
    {
        return strcat_s((sbyte*)_Destination, 260, _Source);
    }

    /// <summary>
    /// Fills the engine's buffer from the current stream position and returns the number of bytes
    /// copied. The count is cut short at end of stream, so 100 bytes requested with 40 left returns
    /// 40, and 0 is returned at the end.
    /// </summary>
    internal static unsafe int recvformakerostream(void* param, void* p, int size)
    {
        System.IO.Stream st;
        int off;
        int len;
        System.IntPtr ptr = new System.IntPtr(param);
        // param is a GCHandle turned into an IntPtr. The handle must stay allocated, and its
        // target must be a Stream, for as long as the engine can call back.
        System.Runtime.InteropServices.GCHandle hand = System.Runtime.InteropServices.GCHandle.FromIntPtr(ptr);
        st = (System.IO.Stream)hand.Target;
        len = size;
        // Keeps the copy within the stream's length so ReadByte never returns -1 inside the loop.
        if (st.Position + size > st.Length)
        {
            len = (int)(st.Length - st.Position);
        }
        off = 0;
        if (0 < len)
        {
            do
            {
                *((sbyte*)(off + (nint)p)) = (sbyte)st.ReadByte();
                off = off + 1;

            } while (off < len);
        }
        return len;
    }

    /// <summary>
    /// Time callback for the engine. It supplies the current UTC time and always succeeds.
    /// </summary>
    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool GetTime(void* param, _SYSTEMTIME* time)
    {
        GetSystemTime(time);
        return true;
    }

    /// <summary>
    /// Reads number bytes at the absolute byte offset held in addr into the engine's buffer. The
    /// last Win32 error is written to errorwin when that pointer is non-null. The function always
    /// reports success.
    /// </summary>
    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool ProcRead(void* param, _ULARGE_INTEGER* addr, uint number, void* buffer, uint* errorwin)
    {
        int p;
        byte[] b;
        System.IO.Stream hFile;
        int num;
        System.IntPtr ptr = new System.IntPtr(param);
        System.Runtime.InteropServices.GCHandle hand = System.Runtime.InteropServices.GCHandle.FromIntPtr(ptr);
        hFile = (System.IO.Stream)hand.Target;
        // addr is read as a signed 64-bit offset.
        hFile.Position = ((long*)addr)[0];
        b = new byte[(int)number];
        hFile.Read(b, 0, (int)number);
        // Captured right after the read so the engine gets the error code for this read and not a
        // later one.
        num = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
        p = 0;
        if (0 < number)
        {
            do
            {
                ((byte*)((nint)buffer + p))[0] = b[p];
                p = p + 1;

            } while ((uint)p < number);
        }
        if (errorwin != null)
        {
            errorwin[0] = (uint)num;
        }
        return true;
    }

    /// <summary>
    /// Mirror of ProcRead: it copies number bytes from the engine's buffer into the stream at the
    /// byte offset in addr. The last Win32 error goes to errorwin when that pointer is non-null.
    /// </summary>
    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool ProcWrite(void* param, _ULARGE_INTEGER* addr, uint number, void* buffer, uint* errorwin)
    {
        int p;
        byte[] b;
        System.IO.Stream hFile;
        int num;
        System.IntPtr ptr = new System.IntPtr(param);
        System.Runtime.InteropServices.GCHandle hand = System.Runtime.InteropServices.GCHandle.FromIntPtr(ptr);
        hFile = (System.IO.Stream)hand.Target;
        hFile.Position = ((long*)addr)[0];
        b = new byte[(int)number];
        p = 0;
        if (0 < number)
        {
            do
            {
                b[p] = ((byte*)((nint)buffer + p))[0];
                p = p + 1;

            } while ((uint)p < number);
        }
        hFile.Write(b, 0, (int)number);
        num = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
        if (errorwin != null)
        {
            errorwin[0] = (uint)num;
        }
        return true;
    }

    /// <summary>
    /// Reports the stream length in bytes through the out pointer. It always reports success.
    /// </summary>
    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool ProcGetSize(void* param, _ULARGE_INTEGER* out_size, uint* errorwin)
    {
        System.IO.Stream hFile;
        System.IntPtr ptr = new System.IntPtr(param);
        System.Runtime.InteropServices.GCHandle hand = System.Runtime.InteropServices.GCHandle.FromIntPtr(ptr);
        hFile = (System.IO.Stream)hand.Target;
        ((long*)out_size)[0] = hFile.Length;
        return true;
    }

    /// <summary>
    /// Sector-based read that assumes 512-byte sectors: the shift by 9 multiplies by 512. Sector 3
    /// with count 2 reads 1024 bytes starting at byte 1536. errorwin is never written.
    /// </summary>
    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool ProcReadSector(void* param, uint sector, uint number, void* buffer, int* errorwin)
    {
        int p;
        int num;
        byte[] b;
        System.IO.Stream hFile;
        System.IntPtr ptr = new System.IntPtr(param);
        System.Runtime.InteropServices.GCHandle hand = System.Runtime.InteropServices.GCHandle.FromIntPtr(ptr);
        hFile = (System.IO.Stream)hand.Target;
        hFile.Position = (long)sector << 9;
        // The count is turned into bytes in int arithmetic, so number must stay below 4194304 to
        // avoid overflowing the byte count.
        num = (int)number << 9;
        b = new byte[num];
        hFile.Read(b, 0, num);
        p = 0;
        if (0 < num)
        {
            do
            {
                ((byte*)((nint)buffer + p))[0] = b[p];
                p = p + 1;

            } while (p < num);
        }
        return true;
    }

    /// <summary>
    /// Sector-based write with the same 512-byte layout as ProcReadSector. Sector 3 with count 2
    /// writes 1024 bytes starting at byte 1536.
    /// </summary>
    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool ProcWriteSector(void* param, uint sector, uint number, void* buffer, int* errorwin)
    {
        int p;
        int num;
        byte[] b;
        System.IO.Stream hFile;
        System.IntPtr ptr = new System.IntPtr(param);
        System.Runtime.InteropServices.GCHandle hand = System.Runtime.InteropServices.GCHandle.FromIntPtr(ptr);
        hFile = (System.IO.Stream)hand.Target;
        hFile.Position = (long)sector << 9;
        num = (int)number << 9;
        b = new byte[num];
        p = 0;
        if (0 < num)
        {
            do
            {
                b[p] = ((byte*)((nint)buffer + p))[0];
                p = p + 1;

            } while (p < num);
        }
        hFile.Write(b, 0, num);
        return true;
    }

    /// <summary>
    /// Gives the stream length in whole 512-byte sectors, rounding down, so 1300 bytes gives 2. A
    /// null target gives 0, and a null out pointer is skipped.
    /// </summary>
    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool ProcGetNumberSector(void* param, uint* out_nb_sector)
    {
        uint lnb;
        System.IO.Stream hFile;
        lnb = 0;
        System.IntPtr ptr = new System.IntPtr(param);
        System.Runtime.InteropServices.GCHandle hand = System.Runtime.InteropServices.GCHandle.FromIntPtr(ptr);
        hFile = (System.IO.Stream)hand.Target;
        if (hFile != null)
        {
            lnb = (uint)(hFile.Length >> 9);
        }
        if (out_nb_sector != null)
        {
            out_nb_sector[0] = lnb;
        }
        return true;
    }

    /// <summary>
    /// Same as ProcReadSector, except the handle's target is a CTLog and the stream comes from it.
    /// </summary>
    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool ProcReadSectorForFE(void* param, uint sector, uint number, void* buffer, int* errorwin)
    {
        int p;
        int num;
        byte[] b;
        System.IO.Stream hFile;
        System.IntPtr ptr = new System.IntPtr(param);
        System.Runtime.InteropServices.GCHandle hand = System.Runtime.InteropServices.GCHandle.FromIntPtr(ptr);
        hFile = ((CTLog)hand.Target).GetStream();
        hFile.Position = (long)sector << 9;
        num = (int)number << 9;
        b = new byte[num];
        hFile.Read(b, 0, num);
        p = 0;
        if (0 < num)
        {
            do
            {
                ((byte*)((nint)buffer + p))[0] = b[p];
                p = p + 1;

            } while (p < num);
        }
        return true;
    }

    /// <summary>
    /// Same as ProcWriteSector, using the stream held by the CTLog behind the handle.
    /// </summary>
    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool ProcWriteSectorForFE(void* param, uint sector, uint number, void* buffer, int* errorwin)
    {
        int p;
        int num;
        byte[] b;
        System.IO.Stream hFile;
        System.IntPtr ptr = new System.IntPtr(param);
        System.Runtime.InteropServices.GCHandle hand = System.Runtime.InteropServices.GCHandle.FromIntPtr(ptr);
        hFile = ((CTLog)hand.Target).GetStream();
        hFile.Position = (long)sector << 9;
        num = (int)number << 9;
        b = new byte[num];
        p = 0;
        if (0 < num)
        {
            do
            {
                b[p] = ((byte*)((nint)buffer + p))[0];
                p = p + 1;

            } while (p < num);
        }
        hFile.Write(b, 0, num);
        return true;
    }

    /// <summary>
    /// Forwards an engine log line to the CTLog behind the handle. The engine's int mode is cast
    /// straight to FATS_Log_Repair, so the two numbering schemes must stay the same. The text is
    /// read as a null-terminated ANSI string.
    /// </summary>
    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool mylogerror(void* param, int mode, uint numberlog, sbyte* s)
    {
        System.IntPtr ptr = new System.IntPtr(param);
        System.Runtime.InteropServices.GCHandle hand = System.Runtime.InteropServices.GCHandle.FromIntPtr(ptr);
        CTLog fe = (CTLog)hand.Target;
        fe.SendLog((global::Garlelio.FAT.FATS_Log_Repair)mode, numberlog, new string(s));
        return true;
    }

    /// <summary>
    /// Always throws an IOException. The message holds the given text, the engine error in hex, the
    /// matching Windows code in decimal, and the message text for that code.
    /// </summary>
    internal static unsafe void exception_io(void* HMF, void* hFat, string context)
    {
        uint errorwin;
        uint num;
        // The engine error must be read before any other engine call on this handle, or it may be
        // overwritten.
        num = fFATS_GetLastError(HMF, hFat);
        errorwin = fFATS_Error2WinError(HMF, num);
        throw new global::System.IO.IOException(string.Concat(string.Concat(string.Concat(string.Concat(string.Concat(string.Concat(string.Concat("IO Error '" + context, "' error-param : '"), string.Format("{0:X}", num)), "' error-windows : '"), errorwin.ToString()), "' : "), GetError(errorwin)), "'"));
    }

    /// <summary>
    /// Same message layout as exception_io, but it throws FATS_Exception.
    /// </summary>
    internal static unsafe void exception_fat(void* HMF, void* hFat, string context)
    {
        uint errorwin;
        uint num;
        num = fFATS_GetLastError(HMF, hFat);
        errorwin = fFATS_Error2WinError(HMF, num);
        throw new global::Garlelio.FAT.FATS_Exception(string.Concat(string.Concat(string.Concat(string.Concat(string.Concat(string.Concat(string.Concat("FATS Error '" + context, "' error-param : '"), string.Format("{0:X}", num)), "' error-windows : '"), errorwin.ToString()), "' : "), GetError(errorwin)), "'"));
    }

    /// <summary>
    /// Takes its error from the read-only image builder handle rather than from a volume handle.
    /// </summary>
    internal static unsafe void exception_makero(void* HMF, void* HBurn, string context)
    {
        uint errorwin;
        uint num;
        num = fFATS_MakeRO_GetError(HMF, HBurn);
        errorwin = fFATS_Error2WinError(HMF, num);
        throw new global::Garlelio.FAT.FATS_Exception(string.Concat(string.Concat(string.Concat(string.Concat(string.Concat(string.Concat(string.Concat("Build-FATS Error '" + context, "' error-param : '"), string.Format("{0:X}", num)), "' error-windows : '"), errorwin.ToString()), "' : "), GetError(errorwin)), "'"));
    }

    /// <summary>
    /// Use this overload when the engine error code is already known, for example from an out
    /// parameter of an open or format call.
    /// </summary>
    internal static unsafe void exception_fat(void* HMF, uint errorparam, string context)
    {
        uint errorwin = fFATS_Error2WinError(HMF, errorparam);
        throw new global::Garlelio.FAT.FATS_Exception(string.Concat(string.Concat(string.Concat(string.Concat(string.Concat(string.Concat(string.Concat("FATS Error '" + context, "' error-param : '"), string.Format("{0:X}", errorparam)), "' error-windows : '"), errorwin.ToString()), "' : '"), GetError(errorwin)), "'"));
    }

    /// <summary>
    /// File-time failures are reported as I/O errors naming the file.
    /// </summary>
    internal static unsafe void exception_ftime(void* HMF, void* hFat, string filename)
    {
        exception_io(HMF, hFat, filename);
    }
#if CPP_RUNTIME_STARTUP
    internal static void ThrowNestedLoadException(global::System.Exception innerException, global::System.Exception nestedException)
    {
        throw new global::e.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowLoadException(string errorMessage)
    {
        throw new global::e.ModuleLoadException(errorMessage);
    }

    internal static void ThrowLoadException(string errorMessage, global::System.Exception innerException)
    {
        throw new global::e.ModuleLoadException(errorMessage, innerException);
    }

    internal static void RegisterUninitializer(global::System.EventHandler handler)
    {
        global::e.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Rebuilds a Guid field by field from the native layout: a 4-byte field, then two 2-byte
    /// fields at offsets 4 and 6, then 8 single bytes at offsets 8 to 15.
    /// </summary>
    [global::System.Security.SecuritySafeCritical]
    internal static unsafe global::System.Guid ToManagedGuid(_GUID* guid)
    {
        global::System.Guid guid2 = new global::System.Guid((uint)(((int*)guid)[0]), ((ushort*)((nint)guid + 4))[0], ((ushort*)((nint)guid + 6))[0], ((byte*)((nint)guid + 8))[0], ((byte*)((nint)guid + 9))[0], ((byte*)((nint)guid + 10))[0], ((byte*)((nint)guid + 11))[0], ((byte*)((nint)guid + 12))[0], ((byte*)((nint)guid + 13))[0], ((byte*)((nint)guid + 14))[0], ((byte*)((nint)guid + 15))[0]);
        return guid2;
    }

    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        int result;
        // Managed code may run only when the native DLL-main reason is greater than 1. Reasons 0
        // and 1 give false.
        if (__scrt_native_dllmain_reason > 1u)
        {
            result = 1;
        }
        else
        {
            result = 0;
        }
        return result != 0;
    }

    [global::System.Security.SecuritySafeCritical]
    internal static unsafe int EmptyCallback(void* cookie)
    {
        // The body does nothing observable. It returns 0 so callers that expect a status code get
        // success.
        global::System.GC.KeepAlive(int.MaxValue);
        return 0;
    }

    [global::System.Security.SecuritySafeCritical]
    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool NeedsInitialization()
    {
        int result;
        // Initialization is needed on either of two paths: when the first check holds and its flag
        // is still clear, or when the second check holds, its flag is clear, and native startup
        // has not begun.
        if ((jt() && !ii) || (ju() && !iq && __scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized))
        {
            result = 1;
        }
        else
        {
            result = 0;
        }
        return (byte)result != 0;
    }

    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool IsInitFlagSet()
    {
        return ig;
    }

    /// <summary>
    /// The reset helpers below return the startup flags and progress values to their starting
    /// states.
    /// </summary>
    internal static void ResetInitialized()
    {
        initializedFlag = 0;
    }

    internal static void ResetUninitialized()
    {
        uninitializedFlag = 0;
    }

    internal static void ResetIsDefaultDomain()
    {
        isDefaultDomain = false;
    }

    internal static void ResetProgressA()
    {
        initProgressA = global::e.Progress.NotStarted;
    }

    internal static void ResetProgressB()
    {
        initProgressB = global::e.Progress.NotStarted;
    }

    internal static void ResetProgressC()
    {
        initProgressC = global::e.Progress.NotStarted;
    }

    internal static void ResetProgressD()
    {
        initProgressD = global::e.Progress.NotStarted;
    }

    /// <summary>
    /// The root string is set first, so a failure inside jx reports the default-domain message.
    /// </summary>
    [global::System.Security.SecuritySafeCritical]
    internal static unsafe void InitializeDefaultDomain(global::e.LanguageSupport* a)
    {
        SetRootString((global::dr*)a, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        jx();
    }

    /// <summary>
    /// The message is set before registering, so a failure while registering names this step.
    /// </summary>
    [global::System.Security.SecurityCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void RegisterUnloadEvents(global::e.LanguageSupport* a)
    {
        SetRootString((global::dr*)a, "The C++ module failed to load during registration for the unload events.\n");
        RegisterUninitializer(OnDomainUnload);
    }

    /// <summary>
    /// Runs the callbacks stored in the per-appdomain exit table.
    /// </summary>
    [global::System.Security.SecurityCritical]
    internal static void RunAppExitCallbacks()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Runs the exit callbacks and resets the startup flags. The native runtime's exit and state
    /// reset happen only when the flag checked here is set, so running this twice does not call
    /// _cexit twice.
    /// </summary>
    [global::System.Security.SecurityCritical]
    internal static unsafe int ShutdownNative(void* cookie)
    {
        _exit_callback();
        ii = false;
        if (im)
        {
            _cexit();
            // The native startup state goes back to uninitialized, so NeedsInitialization can
            // report true again for a later load.
            __scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
            im = false;
        }
        iq = false;
        return 0;
    }

    /// <summary>
    /// Handler for domain unload, registered in RegisterUnloadEvents. It is marked for a
    /// constrained execution region, so it must not allocate or fail partway through.
    /// </summary>
    [global::System.Security.SecurityCritical]
    [global::System.Runtime.ConstrainedExecution.ReliabilityContract(global::System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, global::System.Runtime.ConstrainedExecution.Cer.Success)]
    [global::System.Runtime.ConstrainedExecution.PrePrepareMethod]
    internal static void OnDomainUnload(global::System.Object A_0, global::System.EventArgs A_1)
    {
        int nModuleCount;
        // Runs the teardown only once per module load. It requires that initialization has been
        // recorded, and Interlocked.Exchange lets only the first caller through when unload is
        // signalled more than once.
        if (initializedFlag != 0 && global::System.Threading.Interlocked.Exchange(ref uninitializedFlag, 1) == 0)
        {
            // This is the shared module count raised in InitializeLanguageSupport. Only the caller
            // that brings it to zero goes on to the final step below.
            nModuleCount = global::System.Threading.Interlocked.Decrement(ref ij);
            RunAppExitCallbacks();
            // The final shutdown step runs only for the last module in the domain. The per-module
            // exit callbacks have already run just above.
            if (nModuleCount == 0)
            {
                ko();
            }
        }
    }

    /// <summary>
    /// Undoes the count increment made during a load that failed. If the cleanup itself throws,
    /// both the original and the new exception are reported together as a nested load exception.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThrough]
    [global::System.Security.SecurityCritical]
    [global::System.Runtime.ConstrainedExecution.ReliabilityContract(global::System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, global::System.Runtime.ConstrainedExecution.Cer.Success)]
    internal static unsafe void CleanupOnFailure(global::e.LanguageSupport* a, global::System.Exception innerException)
    {
        int nModuleCount;
        try
        {
            nModuleCount = global::System.Threading.Interlocked.Decrement(ref ij);
            RunAppExitCallbacks();
            if (nModuleCount == 0)
            {
                ko();
            }
        }
        catch (global::System.Exception ex)
        {
            ThrowNestedLoadException(innerException, ex);
        }
    }

    /// <summary>
    /// Allocates the message-string handle. It must be paired with DestroyLanguageSupport, or the
    /// handle leaks.
    /// </summary>
    [global::System.Security.SecurityCritical]
    internal static unsafe global::e.LanguageSupport* ConstructLanguageSupport(global::e.LanguageSupport* a)
    {
        AllocRoot((global::dr*)a);
        return a;
    }

    [global::System.Security.SecurityCritical]
    internal static unsafe void DestroyLanguageSupport(global::e.LanguageSupport* a)
    {
        FreeRoot((global::dr*)a);
    }

    /// <summary>
    /// Loads the module's language support. It bumps the shared module count, runs the startup
    /// chain, and turns any failure into a ModuleLoadException.
    /// </summary>
    [global::System.Security.SecurityCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    [global::System.Runtime.ConstrainedExecution.ReliabilityContract(global::System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, global::System.Runtime.ConstrainedExecution.Cer.Success)]
    internal static unsafe void InitializeLanguageSupport(global::e.LanguageSupport* a)
    {
        bool modVal = false;

        // The empty try with work in the finally makes sure the count increment and the modVal
        // flag are set together. A thread abort cannot land between them, so cleanup runs exactly
        // when the increment happened.
        global::System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetRootString((global::dr*)a, "The C++ module failed to load.\n");
            global::System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                global::System.Threading.Interlocked.Increment(ref ij);
                modVal = true;
            }
            // The message set above stays the root string unless later steps replace it. That
            // string becomes the text of the load exception if anything below throws.
            kl(a);
        }
        catch (global::System.Exception ex2)
        {
            // Cleanup runs only if the count was really raised, so a failure before the increment
            // cannot push the count below its true value.
            if (modVal)
            {
                CleanupOnFailure(a, ex2);
            }
            // This always throws. The message is whatever root string the most recent step stored.
            ThrowLoadException(GetRootString((global::dr*)a), ex2);
        }
    }

    /// <summary>
    /// The dr block holds, in its first int, a GCHandle to the current message string. Get, Set and
    /// Free all read the handle from that same slot.
    /// </summary>
    [global::System.Security.SecuritySafeCritical]
    internal static unsafe global::System.String GetRootString(global::dr* a)
    {
        System.IntPtr ptr = new System.IntPtr(((int*)a)[0]);
        global::System.Runtime.InteropServices.GCHandle hand = (global::System.Runtime.InteropServices.GCHandle)ptr;
        return (global::System.String)hand.Target;
    }

    [global::System.Security.SecurityCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    internal static unsafe global::dr* SetRootString(global::dr* a, global::System.String t)
    {
        System.IntPtr ptr = new System.IntPtr(((int*)a)[0]);
        global::System.Runtime.InteropServices.GCHandle hand = (global::System.Runtime.InteropServices.GCHandle)ptr;
        hand.Target = t;
        return a;
    }

    [global::System.Security.SecurityCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void FreeRoot(global::dr* a)
    {
        // The handle is freed and the slot is zeroed, so a later read sees 0 rather than a stale
        // handle.
        System.IntPtr ptr = new System.IntPtr(((int*)a)[0]);
        global::System.Runtime.InteropServices.GCHandle hand = (global::System.Runtime.InteropServices.GCHandle)ptr;
        hand.Free();
        ((int*)a)[0] = 0;
    }

    /// <summary>
    /// Allocates an empty handle whose target is set later by SetRootString. This must run before
    /// any Get or Set on the same block.
    /// </summary>
    [global::System.Security.SecuritySafeCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    internal static unsafe global::dr* AllocRoot(global::dr* a)
    {
        // The handle is stored truncated to int, so this layout assumes a handle value that fits
        // in 32 bits.
        System.IntPtr ptr = (System.IntPtr)global::System.Runtime.InteropServices.GCHandle.Alloc(null);
        ((int*)a)[0] = (int)ptr;
        return a;
    }

    /// <summary>
    /// Returns the lock handle boxed as a GCHandle, or null while none is stored.
    /// </summary>
    [global::System.Security.SecurityCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    internal static unsafe global::System.ValueType GetLockHandle()
    {
        if (lockHandle != null)
        {
            System.IntPtr ptr1 = new System.IntPtr(lockHandle);
            return (global::System.ValueType)(global::System.Runtime.InteropServices.GCHandle)ptr1;
        }
        return null;
    }

    [global::System.Security.SecurityCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void SetLockObject(object value)
    {
        // The old handle is dropped before the new object is installed through la.
        lockHandle = null;
        la(value);
    }

    [global::System.Security.SecurityCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool IsLockCreated()
    {
        int result;
        if (lb() == null)
        {
            result = 0;
        }
        else
        {
            result = 1;
        }
        return (byte)result != 0;
    }

    /// <summary>
    /// Creates the lock object on first use and resets its count to 0. Each call then adds one
    /// reference, so after two AllocateGlobalLock calls the count is 2.
    /// </summary>
    [global::System.Security.SecurityCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    internal static void AddLockReference()
    {
        if (!IsLockCreated())
        {
            SetLockObject(new global::System.Object());
            lockRefCount = 0;
        }
        lockRefCount = lockRefCount + 1;
    }

    /// <summary>
    /// Each call removes one reference. When the count reaches zero, lc runs. Calls must pair
    /// one-to-one with AddLockReference, or the count goes below zero and lc is never reached.
    /// </summary>
    [global::System.Security.SecurityCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    internal static void ReleaseLockReference()
    {
        lockRefCount = lockRefCount - 1;
        if (lockRefCount == 0)
        {
            lc();
        }
    }

    [global::System.Security.SecurityCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    internal static void EnterLock()
    {
        global::System.Threading.Monitor.Enter(lb());
    }

    [global::System.Security.SecurityCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    internal static void ExitLock()
    {
        global::System.Threading.Monitor.Exit(lb());
    }

    /// <summary>
    /// Enters the lock only if it exists. It returns false, without blocking, when no lock has been
    /// created.
    /// </summary>
    [global::System.Security.SecurityCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool TryEnterGlobalLock()
    {
        bool result;
        result = false;
        if (IsLockCreated())
        {
            EnterLock();
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Must be paired with a TryEnterGlobalLock that returned true. It exits only if the lock
    /// exists.
    /// </summary>
    [global::System.Security.SecurityCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool TryExitGlobalLock()
    {
        bool result;
        result = false;
        if (IsLockCreated())
        {
            ExitLock();
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Takes a reference and reports whether the lock now exists.
    /// </summary>
    [global::System.Security.SecurityCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool AllocateGlobalLock()
    {
        AddLockReference();
        return IsLockCreated();
    }

    [global::System.Security.SecurityCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    internal static void FreeGlobalLock()
    {
        ReleaseLockReference();
    }

    /// <summary>
    /// Appends one callback to an exit table whose begin and end pointers are held encoded. The
    /// whole update runs under the global lock. The function returns 0 on success and -1 for a null
    /// callback, a missing lock, or out of memory.
    /// </summary>
    [global::System.Security.SecurityCritical]
    internal static unsafe int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e)
    {
        delegate*<void>* lpMem;
        delegate*<void>* pMem;
        uint oldsize;
        uint addsize;
        uint os;
        int count;
        delegate*<void> stored = null;

        // A null callback is rejected before any lock is taken or any memory is touched.
        if (func == null)
            return -1;
        // Registration only happens once the lock exists. Without it the table is not touched and
        // -1 is returned.
        if (TryEnterGlobalLock())
        {
            try
            {
                try
                {
                    lpMem = (delegate*<void>*)DecodePointer(*__ponexitbegin_e);
                    pMem = (delegate*<void>*)DecodePointer(*__ponexitend_e);
                    // The byte distance between the end and begin pointers; shifting it right by 2
                    // below turns it into a slot count of 4-byte entries. With 40 bytes in use,
                    // count is 40 and 10 slots are taken.
                    count = (int)((nint)pMem - (nint)lpMem);
                    // Grows the table only when the used slots reach the capacity minus one. With
                    // capacity 32 and 31 slots used, 32 - 1 < 31 is false, so there is no growth
                    // yet. At 32 used it grows. The unsigned subtraction stays in range because
                    // capacity starts at 32 and only increases.
                    if (*__pexit_list_size - 1u < ((uint)count >> 2))
                    {
                        try
                        {
                            oldsize = *__pexit_list_size * 4;
                            // The growth step is the current byte size, capped at 2048 bytes. A
                            // 128-byte table grows to 256 bytes, and a 4096-byte table grows by
                            // 2048 to 6144.
                            addsize = oldsize < 2048u ? oldsize : 2048u;
                            System.IntPtr other = System.Runtime.InteropServices.Marshal.ReAllocHGlobal(new System.IntPtr((void*)lpMem), new System.IntPtr((int)(oldsize + addsize)));
                            // The end pointer is rebuilt from the byte count on the new block,
                            // because ReAllocHGlobal may move the memory and the old end pointer
                            // would then point into freed storage.
                            pMem = (delegate*<void>*)((nint)other.ToPointer() + count);
                            lpMem = (delegate*<void>*)other.ToPointer();
                            os = *__pexit_list_size;
                            *__pexit_list_size = os + (512u < os ? 512u : os);
                        }
                        catch (System.OutOfMemoryException)
                        {
                            System.IntPtr other2 = System.Runtime.InteropServices.Marshal.ReAllocHGlobal(new System.IntPtr((void*)lpMem), new System.IntPtr((int)(*__pexit_list_size * 4 + 8)));
                            // The end pointer is moved by the same offset the block moved, so it
                            // keeps its position relative to the new start.
                            pMem = (delegate*<void>*)((nint)other2.ToPointer() - (nint)lpMem + (nint)pMem);
                            lpMem = (delegate*<void>*)other2.ToPointer();
                            *__pexit_list_size = *__pexit_list_size + 2u;
                        }
                    }

                    *pMem = func;
                    pMem = pMem + 1;
                    // This records that the insert finished. If the table could not grow, it stays
                    // null and the caller gets -1.
                    stored = func;
                    *__ponexitbegin_e = (delegate*<void>*)EncodePointer((void*)lpMem);
                    *__ponexitend_e = (delegate*<void>*)EncodePointer((void*)pMem);
                }
                catch (System.OutOfMemoryException)
                {
                }
            }
            finally
            {
                // The lock is released on every path, including when an exception escapes, so a
                // failed registration cannot leave later registrations blocked.
                TryExitGlobalLock();
            }
            if (stored != null)
            {
                return 0;
            }
        }

        // This value is reached when the global lock has not been created, or when the insert
        // failed.
        return -1;
    }

    /// <summary>
    /// Sets up the process-wide exit table with room for 32 four-byte slots (128 bytes), with begin
    /// equal to end because it starts empty. It returns 0 without allocating if the global lock
    /// cannot be created.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThrough]
    [global::System.Security.SecurityCritical]
    internal static unsafe int _initatexit_m()
    {
        int result = 0;
        if (AllocateGlobalLock())
        {
            System.IntPtr Res = System.Runtime.InteropServices.Marshal.AllocHGlobal(128);
            // Stored encoded, to match the DecodePointer calls in _atexit_helper.
            jb = (delegate*<void>*)EncodePointer(Res.ToPointer());
            jf = jb;
            jc = 32;
            result = 1;
        }

        return result;
    }

    /// <summary>
    /// This is the per-appdomain counterpart of _initatexit_m, with the same 128-byte, 32-slot
    /// layout. It returns 1 even when the lock could not be created, in which case the table is
    /// left unallocated.
    /// </summary>
    [global::System.Security.SecurityCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    internal static unsafe int _initatexit_app_domain()
    {
        if (AllocateGlobalLock())
        {
            System.IntPtr result = System.Runtime.InteropServices.Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(result.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32;
        }

        return 1;
    }

    [global::System.Diagnostics.DebuggerStepThrough]
    internal static System.ModuleHandle GetThisModuleHandle()
    {
        return typeof(global::e.ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// Treats the given value as a metadata method token from this module and returns the native
    /// entry point the runtime produces for it.
    /// </summary>
    [global::System.Security.SecurityCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    internal static unsafe delegate*<void*> ResolveMethod(delegate*<void*> methodToken)
    {
        System.IntPtr fnptr;
        System.RuntimeMethodHandle handle;
        System.ModuleHandle thisModule = GetThisModuleHandle();
        handle = thisModule.ResolveMethodHandle((int)(void*)methodToken);
        fnptr = handle.GetFunctionPointer();
        return (delegate*<void*>)fnptr.ToPointer();
    }
#endif
}
