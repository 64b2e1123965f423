namespace Garlelio
{
    /// <summary>
    /// Authorization of an opened PToP licence, as returned by PToP.Authorization().
    /// </summary>
    public class PToP_LicenseInfo
    {
    }
}
