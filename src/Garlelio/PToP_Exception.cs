/*
 * Exception type thrown by PToP for failures during initialization and use.
 */
using System;

namespace Garlelio
{
    public class PToP_Exception : Exception
    {
        public PToP_Exception(string str)
            : base(str) { }

        public PToP_Exception() { }
    }
}
