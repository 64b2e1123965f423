using System.Runtime.InteropServices;

namespace Garlelio.Disk.FileSystem.HandlerV1
{
    /// <summary>
    /// Définition de la classe IsFileDeletable
    /// </summary>
    public class TIsFileDeletable : TB
    {
        /// <summary>
        /// Déclaration du repertoire/Fichier
        /// </summary>
        private bool out_IsDirectory;

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="out_filename"></param>
        /// <param name="out_param"></param>
        /// <param name="_out_IsDirectory"></param>
        public TIsFileDeletable(TRemoteAccess out_filename, TParam out_param, [MarshalAs(UnmanagedType.U1)] bool _out_IsDirectory)
            : base(out_filename,out_param)
        {
            // The flag records whether the target is a directory, so the handler can tell a
            // directory check from a file check.
            out_IsDirectory = _out_IsDirectory;
        }//TIsFileDeletable

        /// <summary>
        /// Le nom est un repertoire/fichier
        /// </summary>
        /// <returns>bool</returns>
        public bool Directory
        {
            // The getter returns the flag marshalled as a one-byte boolean, matching the
            // constructor parameter.
            [return: MarshalAs(UnmanagedType.U1)] get { return out_IsDirectory; }
        }//Directory

    }//TIsFileDeletable
}//Namespace
