using System.Runtime.InteropServices;

namespace Garlelio.Disk.FileSystem.HandlerV1
{
    /// <summary>
    /// Class TReadFile define access to Read function
    /// </summary>
    public class TReadFile : TReadRaw
    {
        /// <summary>
        /// TReadFile constructor
        /// </summary>
        /// <param name="out_filename"></param>
        /// <param name="out_param"></param>
        /// <param name="out_len"></param>
        /// <param name="out_isio"></param>
        /// <param name="out_seek"></param>
        public TReadFile(TRemoteAccess out_filename, TParam out_param, uint out_len, [MarshalAs(UnmanagedType.U1)]bool out_isio, ulong out_seek)
            :  base(out_filename, out_param,  out_len,  out_isio,  out_seek)
        {

        }//TReadFile
    }//TReadFile
}//Namespace
