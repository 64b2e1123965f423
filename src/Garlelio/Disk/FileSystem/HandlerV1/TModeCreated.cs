namespace Garlelio.Disk.FileSystem.HandlerV1
{
    /// <summary>
    /// What a create request did, as the handler reports it in TCreateFile.o_ModeCreated.
    /// </summary>
    public enum TModeCreated : uint
    {
        Superseded = 0,
        Opened = 1,
        Created = 2,
        Overwritten = 3,
        Exists = 4,
        DoesNotExist = 5
    }
}
