using System;

namespace Garlelio
{
    /// <summary>
    /// Holds the handle of an opened licence; every part's License property takes one. A value
    /// left at its default holds no licence (Handle is zero).
    /// </summary>
    public struct License
    {
        public IntPtr Handle;
    }
}
