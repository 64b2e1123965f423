using System;
using System.Runtime.InteropServices;

namespace Garlelio.Disk.FileSystem.HandlerV1
{
    /// <summary>
    /// Définition de la structure de données TIoCtl
    /// </summary>
    public class TIoCtl : TB
    {
        /// <summary>
        /// Taille du buffer de sortie <0 ou >0
        /// </summary>
        private UInt32 out_sizeOutputBufferLength;

        /// <summary>
        /// Status -1/0
        /// </summary>
        private UInt32 out_ioctl;

        /// <summary>
        /// Build internal ioctl
        /// </summary>
        private bool in_buildinternalioctl;

        /// <summary>
        /// Input Buffer
        /// </summary>
        private byte[] bufin;

        /// <summary>
        /// Output Buffer
        /// </summary>
        private byte[] bufout;

        /// <summary>
        /// TIoCtl constructor
        /// </summary>
        /// <param name="out_filename"></param>
        /// <param name="out_param"></param>
        /// <param name="_out_sizeOutputBufferLength"></param>
        /// <param name="_out_ioctl"></param>
        /// <param name="_bufin"></param>
        public TIoCtl(TRemoteAccess out_filename, TParam out_param, UInt32 _out_sizeOutputBufferLength, UInt32 _out_ioctl, byte[] _bufin)
            :base(out_filename,out_param)
        {
            // The requested output length is stored but has no getter here, so nothing outside
            // this class can read it.
            out_sizeOutputBufferLength = _out_sizeOutputBufferLength;
            out_ioctl = _out_ioctl;
            // The internal-execute flag always starts true; a handler sets it to false to change
            // how the request is handled.
            in_buildinternalioctl = true;
            // The input buffer is kept by reference, so later changes by the caller remain visible
            // through InBytes.
            bufin = _bufin;
            // OutBytes is null until a handler assigns a result, so readers must treat null as no
            // output.
            bufout = null;
        }//TIoCtl

        /// <summary>
        /// Property InBytes
        /// </summary>
        /// <returns>byte[]</returns>
        public byte[] InBytes
        {
            get { return bufin; }
        }//InBytes

        /// <summary>
        /// Property OutBytes
        /// </summary>
        /// <returns>byte[]</returns>
        public byte[] OutBytes
        {
            get { return bufout; }
            set { bufout = value; }
        }//OutBytes

        /// <summary>
        /// Property InternalIoctlExecute 
        /// </summary>
        /// <returns>bool</returns>
        public bool InternalIoctlExecute
        {
            [return: MarshalAs(UnmanagedType.U1)] get { return in_buildinternalioctl; }
            [param: MarshalAs(UnmanagedType.U1)] set { in_buildinternalioctl = value; }
        }

        /// <summary>
        /// CtlCode
        /// </summary>
        /// <returns>UInt32</returns>
        public UInt32 CtlCode
        {
            // The control code is returned exactly as received.
            get { return out_ioctl; }
        }

    }//TIoCtl
}//Namespace
