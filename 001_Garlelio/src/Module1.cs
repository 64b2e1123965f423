/// <summary>
/// Members of the native module shared by every part.
/// </summary>
internal partial class Module1
{
    // One process-wide switch (also reached as Constants.sapi_natif and
    // skin_solumaze.sapi_natif): use the native API rather than the default one.
    internal static bool sapi_natif;

    // Version of the managed classes, reported by each part's ClassVersion().
    internal const uint classversion = 516u;
}
