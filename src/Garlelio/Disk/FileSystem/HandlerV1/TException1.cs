using System;

namespace Garlelio.Disk.FileSystem.HandlerV1
{
    /// <summary>
    /// Définition de la structure de données TException
    /// </summary>
    public class TException1 : TB
    {
        /// <summary>
        /// Fonction
        /// </summary>
        private ushort function;

        /// <summary>
        /// Index
        /// </summary>
        private uint index;

        /// <summary>
        /// Adresse instruction erronée
        /// </summary>
        private uint addr;

        /// <summary>
        /// Code Exception
        /// </summary>
        private uint exceptioncode;

        /// <summary>
        /// TException1
        /// </summary>
        /// <param name="out_filename"></param>
        /// <param name="out_param"></param>
        /// <param name="_function"></param>
        /// <param name="_index"></param>
        /// <param name="_addr"></param>
        /// <param name="_exceptioncode"></param>
        public TException1(TRemoteAccess out_filename, TParam out_param, ushort _function, uint _index, uint _addr, uint _exceptioncode):
            base(out_filename, out_param)
        {
            // All four values are kept as given.
            function = _function;
            index = _index;
            addr = _addr;
            exceptioncode = _exceptioncode;
        }//TException1

        /// <summary>
        /// Property Function
        /// </summary>
        /// <returns>UInt16 Function</returns>
        public ushort Function
        {
            get { return function; }
        }//Function

        /// <summary>
        /// Property Index
        /// </summary>
        /// <returns>UInt32 Index</returns>
        public uint Index
        {
            get { return index; }
        }//Index

        /// <summary>
        /// Property Code
        /// </summary>
        /// <returns>UInt32 Code</returns>
        public uint Code
        {
            get { return exceptioncode; }
        }//Code

        /// <summary>
        /// Property Addr of program
        /// </summary>
        /// <returns>IntPtr Addr of program</returns>
        public IntPtr Addr
        {
            get { return new IntPtr(addr); }
        }//Addr
    }//TException
}//Namespace
