// TEMPORARY, for part 004 only while part 007 (issue 7) is joined in parallel: the 007 member
// that 007's TPSetList1.cs (004's TPGetList1) needs. The lead drops this file at merge in favour
// of issue 7's version.
using System;

internal unsafe partial class Module1
{
    // DateTime to FILETIME (100 ns ticks since 1601 UTC); a time before 1601 gives zero.
    internal static void transtime(DateTime t, _FILETIME* ft)
    {
        long v = (t.Kind == DateTimeKind.Local ? t.ToUniversalTime() : t).Ticks - 504911232000000000L;
        if (v < 0)
        {
            v = 0;
        }
        ft->dwLowDateTime = (uint)v;
        ft->dwHighDateTime = (uint)(v >> 32);
    }
}
