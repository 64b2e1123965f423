using System;
using System.Runtime.InteropServices;

namespace Garlelio.FAT;

public partial class FATS_LicenseInfo : IDisposable
{
	/// <summary>
	/// Both pointers stay null until set, and every getter checks its block for null, so a missing
	/// licence reads as a default instead of failing.
	/// </summary>
	private unsafe TFATS_AUTHORIZATION* tlic;

	/// <summary>
	/// Allowed-FAT block read by the four FAT_ getters; while it is null, each of them returns
	/// false.
	/// </summary>
	private unsafe TFATS_ALLOWED* tfat;

	public unsafe bool Write
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			if (tlic == null)
			{
				return false;
			}
			return tlic->Write != 0;
		}
	}

	public unsafe long Capacity
	{
		get
		{
			if (tlic == null)
			{
				// -1 marks a missing licence here, so it is not confused with a capacity of zero
				// from a loaded licence.
				return -1L;
			}
			return tlic->capacity;
		}
	}

	public unsafe bool EnumDirectory
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			if (tlic == null)
			{
				return false;
			}
			return tlic->EnumDirectory != 0;
		}
	}

	public unsafe int RecursionPAth
	{
		get
		{
			if (tlic == null)
			{
				// Without a licence the recursion and file-per-directory limits read as 0, while
				// NumberOpenedFile reads as -1.
				return 0;
			}
			return tlic->RecursionCounter;
		}
	}

	public unsafe bool GetTime
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			if (tlic == null)
			{
				return false;
			}
			return tlic->GetTime != 0;
		}
	}

	public unsafe bool OpenFatStream
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			if (tlic == null)
			{
				return false;
			}
			return tlic->OpenFatStream != 0;
		}
	}

	public unsafe bool Tag
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			if (tlic == null)
			{
				return false;
			}
			return tlic->Tag != 0;
		}
	}

	public unsafe bool RuntimeExtra1
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			if (tlic == null)
			{
				return false;
			}
			return tlic->Runtime_Extra1 != 0;
		}
	}

	public unsafe bool RuntimeExtra2
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			if (tlic == null)
			{
				return false;
			}
			return tlic->Runtime_Extra2 != 0;
		}
	}

	public unsafe bool Format
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			if (tlic == null)
			{
				return false;
			}
			return tlic->format != 0;
		}
	}

	public unsafe bool OpenSameFile
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			if (tlic == null)
			{
				return false;
			}
			return tlic->sameopenfile != 0;
		}
	}

	public unsafe bool Encipher
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			if (tlic == null)
			{
				return false;
			}
			return tlic->Encipher != 0;
		}
	}

	public unsafe bool FAT_Reever
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			if (tfat != null)
			{
				return tfat->FAT_Reever != 0;
			}
			return false;
		}
	}

	public unsafe bool FAT_Roover
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			if (tfat != null)
			{
				return tfat->FAT_Roover != 0;
			}
			return false;
		}
	}

	public unsafe bool FAT_Rooxster
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			if (tfat != null)
			{
				return tfat->FAT_Rooxster != 0;
			}
			return false;
		}
	}

	public unsafe bool FAT_IgMa
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			if (tfat != null)
			{
				return tfat->FAT_IgMa != 0;
			}
			return false;
		}
	}

	public unsafe bool FormatWithProtectSector
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			if (tlic == null)
			{
				return false;
			}
			return tlic->FormatWithProtectSector != 0;
		}
	}

	public unsafe bool FormatWithSizeSector
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			if (tlic == null)
			{
				return false;
			}
			return tlic->FormatWithSizeSector != 0;
		}
	}

	public unsafe int NumberFileByDirectory
	{
		get
		{
			if (tlic == null)
			{
				return 0;
			}
			return tlic->FileCounter;
		}
	}

	public unsafe int NumberOpenedFile
	{
		get
		{
			if (tlic == null)
			{
				// -1 here matches the Capacity default for a missing licence, unlike the two other
				// counters, which fall back to 0.
				return -1;
			}
			return tlic->OpenedFileCounter;
		}
	}

	public unsafe FATS_LicenseInfo(void* i, void* j)
	{
		tlic = null;
		tfat = null;
		I(i, j);
	}

	private unsafe void lp()
	{
		// Deletes both native blocks and nulls them, after which every getter falls back to its
		// default value.
		Module1.delete(tlic);
		Module1.delete(tfat);
		tlic = null;
		tfat = null;
	}

	/// <summary>
	/// Only an explicit Dispose reaches lp; there is no finalizer here that deletes the native
	/// blocks.
	/// </summary>
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			lp();
		}
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}
}
