using System.Runtime.InteropServices;

namespace Garlelio.Disk.FileSystem.HandlerV1
{
    /// <summary>
    /// Classe TWriteFile définit Write Function.
    /// Ajout du contenu du buffer
    /// </summary>
    public class TWriteFile : TWriteRaw
    {
        /// <summary>
        /// TWriteFile constructor with content buffer
        /// </summary>
        /// <param name="out_filename"></param>
        /// <param name="out_param"></param>
        /// <param name="out_len"></param>
        /// <param name="out_isio"></param>
        /// <param name="out_seek"></param>
        /// <param name="out_buf"></param>
        public TWriteFile(TRemoteAccess out_filename, TParam out_param, uint out_len,[MarshalAs(UnmanagedType.U1)] bool out_isio, ulong out_seek, byte[] out_buf)
            : base(out_filename, out_param, out_len, out_isio, out_seek, out_buf)
        {

        }//TWriteFile
    }//TWriteFile
}//Namespace
