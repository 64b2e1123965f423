using System.Runtime.InteropServices;

namespace Garlelio.Disk.FileSystem.HandlerV1
{
    /// <summary>
    /// Définition de la classe Close
    /// </summary>
    public class TClose : TB
    {
        /// <summary>
        /// Delete fichier
        /// </summary>
        private bool deleteonclose;

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="out_filename"></param>
        /// <param name="out_param"></param>
        public TClose(TRemoteAccess out_filename, TParam out_param, [MarshalAs(UnmanagedType.U1)] bool _deleteonclose)
            : base(out_filename,out_param)
        {
            // The flag is taken as a one-byte boolean and kept unchanged; whether the file is
            // deleted is left to whoever reads DeleteOnClose.
            deleteonclose = _deleteonclose;
        }//TClose

        /// <summary>
        /// Delete fichier à la fermeture 
        /// </summary>
        /// <returns>bool</returns>
        public bool DeleteOnClose
        {
            // The getter returns the flag marshalled as a one-byte boolean, the same form it was
            // received in.
            [return: MarshalAs(UnmanagedType.U1)] get { return deleteonclose; }
        }//DeleteOnClose

    }//TClose
}//Namespace
