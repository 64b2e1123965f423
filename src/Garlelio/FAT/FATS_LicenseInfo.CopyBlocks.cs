namespace Garlelio.FAT;

public partial class FATS_LicenseInfo
{
	/// <summary>
	/// Keeps its own copies of the runtime's authorization (i) and allowed-FAT (j) blocks, which
	/// Dispose frees; a null block leaves its getters at their defaults.
	/// </summary>
	private unsafe void I(void* i, void* j)
	{
		if (i != null)
		{
			tlic = (TFATS_AUTHORIZATION*)Module1.@new((uint)sizeof(TFATS_AUTHORIZATION));
			*tlic = *(TFATS_AUTHORIZATION*)i;
		}
		if (j != null)
		{
			tfat = (TFATS_ALLOWED*)Module1.@new((uint)sizeof(TFATS_ALLOWED));
			*tfat = *(TFATS_ALLOWED*)j;
		}
	}
}
