namespace Garlelio
{
    public partial class LinkProcI_LicenseInfo
    {
        /// <summary>
        /// Keeps its own copy of the runtime's licence block, freed by Dispose.
        /// </summary>
        private unsafe void I(void* i)
        {
            if (i != null)
            {
                tlic = (TLICENSE_LP_INFO*)Module1.@new((uint)sizeof(TLICENSE_LP_INFO));
                *tlic = *(TLICENSE_LP_INFO*)i;
            }
        }
    }
}
