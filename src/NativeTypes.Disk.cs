// Native blocks of the disk driver that Module1 reads. Their fields are reached by x86 byte
// offset through Module1.At and Module1.Slot (each 4-byte slot scaled to pointer size), so the
// structs carry no fields; each comment gives the x86 layout that the callbacks read.

// Handle (process id) 0, file name 4, related file name 8, full file name 12.
internal struct _T_H_VDFS { }

// File parameter (address of a TPARAMFILE, 64-bit) 0, disk parameter (GCHandle of the HD) 8.
internal struct _TPARAM_VDFS { }

// GCHandle of the file object that the handler gave back at create 0.
internal struct TPARAMFILE { }

// List node: data 0, next 4, previous 8, last 12.
internal struct TSTACK { }

// Listing: list of _WIN32_FIND_DATAW 0, cursor 4.
internal struct TFINDFILE { }

// Mount block: disk parameter 0, TIN_VDFS 8, then written back: ID 36 (16-bit), flags mounted 40,
// driver name 44, volume UUID 48, DOS name 52.
internal struct _TVDFS { }

// Mount options: wait 0, time-out 4, number of threads 8, flags 12 (share mode in bits 19 and 20),
// DOS name asked for 16, tag 20, licence handle 24.
internal struct TIN_VDFS { }

internal enum _TVDFS_SHARE : byte
{
    None = 0,
    Read = 1,
    Write = 2,
    ReadWrite = 3
}

internal struct TVDRS_LICENSE_GLOBAL { }

// Request blocks, named after their callback in Module1, whose comment gives the layout.
internal struct _PROC_TLOCK { }
internal struct _PROC_TDirectory { }
internal struct _PROC_TWRITERAW { }
internal struct _PROC_TWRITEFILE { }
internal struct _PROC_TREADRAW { }
internal struct _PROC_TREADFILE { }
internal struct _PROC_TLOCKFILE { }
internal struct PROC_TQUERYPATH { }
internal struct _PROC_TBASICINFORMATION { }
internal struct PROC_TALLOCINFORMATION { }
internal struct _PROC_TRENAMEINFORMATION { }
internal struct _PROC_TSHORTNAME { }
internal struct _PROC_TVALIDDATALENGTH { }
internal struct _PROC_TFLUSHCLOSEFILE { }
internal struct _PROC_TIsDeletable { }
internal struct _PROC_TENUMDIR { }
internal struct _PROC_TGETINFORMATION { }
internal struct _PROC_TFileFsSizeInformation { }
internal struct _PROC_TFileFsFullSizeInformation { }
internal struct _PROC_TAttributeTag { }
internal struct _PROC_TStream { }
internal struct _PROC_TSVI_NAME { }
internal struct _PROC_TEjectMedia { }
internal struct _PROC_TSEEKFILE { }
internal struct _PROC_TCREATEFILE { }
internal struct _PROC_TVOLUMEINFORMATION { }
internal struct _PROC_TATTRIBUTEINFORMATION { }
internal struct _PROC_TFINDFILE { }
internal struct _TVDFS_IOCTLDB { }
internal struct _TVDFS_EXCEPTION { }
