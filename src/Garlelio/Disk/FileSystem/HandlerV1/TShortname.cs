using System;

namespace Garlelio.Disk.FileSystem.HandlerV1
{
    /// <summary>
    /// Get Shortname
    /// </summary>
    public class TShortname : TB
    {
        /// <summary>
        /// Nom court
        /// </summary>
        private string _out_source_FileName;

        /// <summary>
        /// TShortName
        /// </summary>
        /// <param name="out_filename"></param>
        /// <param name="out_param"></param>
        /// <param name="tn"></param>
        public unsafe TShortname(TRemoteAccess out_filename, TParam out_param, char* tn):
            base(out_filename, out_param)
        {
            // new string(char*) copies up to the first null character, so tn must be a valid
            // null-terminated pointer for the length of this call.
            _out_source_FileName = new string(tn); 
        }//TShortname

        /// <summary>
        /// Obtenir le nom court
        /// </summary>
        /// <returns>String Name</returns>
        public string Name
        {
            // Read-only; the name is fixed at construction.
            get { return _out_source_FileName; }
        }//Name

    }//TShortname
}//Namespace
