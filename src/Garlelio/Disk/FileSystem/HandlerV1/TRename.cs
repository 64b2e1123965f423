using System;
using System.Runtime.InteropServices;

namespace Garlelio.Disk.FileSystem.HandlerV1
{
    /// <summary>
    /// Renommage de fichier
    /// </summary>
    public class TRename : TB
    {
        /// <summary>
        /// Ancien nom du fichier
        /// </summary>
        private string _out_source_FileName;

        /// <summary>
        /// Nouveau nom du fichier
        /// </summary>
        private string _out_dest_FileName;

        /// <summary>
        /// ReplaceIfExists
        /// </summary>
        private bool out_ReplaceIfExists;

        /// <summary>
        /// TRename class Constructor
        /// </summary>
        /// <param name="out_filename"></param>
        /// <param name="out_param"></param>
        /// <param name="old"></param>
        /// <param name="dst"></param>
        public unsafe TRename(TRemoteAccess out_filename, TParam out_param, char* old, char* dst, [MarshalAs(UnmanagedType.U1)]bool ReplaceIfExists)
            : base(out_filename, out_param)
        {
            // new string(char*) reads up to the first null character, so both pointers must point
            // to null-terminated text that is still valid during this call.
            _out_source_FileName = new string(old);
            // The copies are managed strings, so the native buffers may be released once the
            // constructor returns.
            _out_dest_FileName = new string(dst);
            // The flag arrives marshalled as a one-byte boolean and is kept as given.
            out_ReplaceIfExists = ReplaceIfExists;
        }//TRename

        /// <summary>
        /// Property Old Name 
        /// </summary>
        /// <returns>String old</returns>
        public string Old
        {
            get { return _out_source_FileName; }
        }//Old

        /// <summary>
        /// Property New Name 
        /// </summary>
        /// <returns>String New</returns>
        public string New
        {
            get { return _out_dest_FileName; }
        }//New

        /// <summary>
        /// Property ReplaceIfExists 
        /// </summary>
        /// <returns>bool</returns>
        public bool ReplaceIfExists
        {
            // The getter returns the value marshalled as a one-byte boolean, matching how it came
            // in.
            [return: MarshalAs(UnmanagedType.U1)] get { return out_ReplaceIfExists; }
        }//ReplaceIfExists

    }//TRename
}//Namespace
