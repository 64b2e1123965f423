namespace Garlelio.Disk.FileSystem.HandlerV1
{
    /// <summary>
    /// Which group of fields a TGetInformation request asks for, numbered as the driver sends it.
    /// </summary>
    public enum TFileInformationClass
    {
        Basic = 4,
        Standard = 5,
        Internal = 6,
        Ea = 7,
        Access = 8,
        Position = 14,
        Mode = 16,
        Alignment = 17,
        All = 18,
        NetworkOpen = 34
    }
}
