namespace Garlelio
{
    internal static class PTOP_FLAG
    {
        // Copy function (bit 2), the flag a new PToP starts with.
        internal const uint cp = 4u;
    }

    internal static class PTOP_VERSION
    {
        internal const uint classversion = 8u;
    }
}
