/*
 * Carries one file-information query. The constructor stores the remote access and parameter
 * objects through the TB base and fixes the requested information class. Every other value is a
 * plain get/set slot. Until a setter writes them, the times read as DateTime.MinValue, the numbers
 * as zero, the attributes as no flags and both flags as false, so an unset value cannot be told
 * from a real zero. The information class is read-only, so one instance answers one class of
 * query.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace Garlelio.Disk.FileSystem.HandlerV1
{  
    /// <summary>
    /// Structure de données pour GetInformationFile
    /// </summary>
    public class TGetInformation : TB
    {
        /// <summary>
        /// CreationTime
        /// </summary>
        private DateTime _in_CreationTime;

        /// <summary>
        /// LastAccessTime
        /// </summary>
        private DateTime _in_LastAccessTime;

        /// <summary>
        /// LastWriteTime
        /// </summary>
        private DateTime _in_LastWriteTime;

        /// <summary>
        /// ChangeTime
        /// </summary>
        private DateTime _in_ChangeTime;

        /// <summary>
        /// Offsets and sizes are unsigned 64-bit, so each is kept whole rather than split into high
        /// and low halves as the listing record does.
        /// </summary>
        private ulong _in_CurrentByteOffset;

        private ulong _in_IndexNumber;

        private ulong _in_EndOfFile;

        private ulong _in_AllocationSize;

        private uint _in_NumberOfLinks;

        private uint _in_AccessFlags;

        private uint _in_AlignmentRequirement;

        /// <summary>
        /// Holds System.IO.FileAttributes flags. A zero value means no flag is set, which is not
        /// the same as Normal.
        /// </summary>
        private FileAttributes _in_FileAttributes;

        private uint _in_EaSize;

        private uint _in_Mode;


        /// <summary>
        /// Suppression du fichier en attente
        /// </summary>
        private bool _in_DeletePending;

        /// <summary>
        /// Est-ce un repertoire ?
        /// </summary>
        private bool _in_IsDirectory;

        /// <summary>
        /// GetFileInformation(LPVOID out_buf< in out_buflen < out fout_cmdclass< out FileHandleObject, out FileObject, out ProcessId, out ThreadId)
        /// </summary>
        private TFileInformationClass out_cmdclass;

        /// <summary>
        /// Constructeur en RO
        /// </summary>
        /// <param name="out_filename"></param>
        /// <param name="out_param"></param>
        /// <param name="_out_cmdclass"></param>
        public TGetInformation(TRemoteAccess out_filename, TParam out_param, TFileInformationClass _out_cmdclass) :
            base(out_filename, out_param)
        {
            // The information class is the only value set here, and nothing can change it
            // afterwards.
            out_cmdclass = _out_cmdclass;
        }//TGetInformation

        public TFileInformationClass Class
        {
            get { return out_cmdclass; }
        }//Class


        public DateTime CreationTime
        {
            get { return _in_CreationTime; }
            // Each time setter stores the value as given. It does not check Kind, range, or order
            // against the other times.
            set { _in_CreationTime = value; }
        }//CreationTime

        public DateTime LastAccessTime
        {
            get { return _in_LastAccessTime; }
            set { _in_LastAccessTime = value; }
        }//LastAccessTime

        public DateTime LastWriteTime
        {
            get { return _in_LastWriteTime; }
            set { _in_LastWriteTime = value; }
        }//LastWriteTime

        public DateTime ChangeTime
        {
            get { return _in_ChangeTime; }
            set { _in_ChangeTime = value; }
        }//ChangeTime

        public ulong CurrentByteOffset
        {
            get { return _in_CurrentByteOffset; }
            // Like every numeric setter here, it stores the value unchecked. An EndOfFile larger
            // than AllocationSize, for example, is kept as is.
            set { _in_CurrentByteOffset = value; }
        }

        public ulong IndexNumber
        {
            get { return _in_IndexNumber; }
            set { _in_IndexNumber = value; }
        }

        public ulong EndOfFile
        {
            get { return _in_EndOfFile; }
            set { _in_EndOfFile = value; }
        }

        public ulong AllocationSize
        {
            get { return _in_AllocationSize; }
            set { _in_AllocationSize = value; }
        }

        public uint NumberOfLinks
        {
            get { return _in_NumberOfLinks; }
            set { _in_NumberOfLinks = value; }
        }

        public uint AccessFlags
        {
            get { return _in_AccessFlags; }
            set { _in_AccessFlags = value; }
        }

        public uint AlignmentRequirement
        {
            get { return _in_AlignmentRequirement; }
            set { _in_AlignmentRequirement = value; }
        }

        public FileAttributes Attributes
        {
            get { return _in_FileAttributes; }
            set { _in_FileAttributes = value; }
        }

        public uint EaSize
        {
            get { return _in_EaSize; }
            set { _in_EaSize = value; }
        }

        public uint Mode
        {
            get { return _in_Mode; }
            set { _in_Mode = value; }
        }



        /// <summary>
        /// Classe fermée en attente car la classe DeleteFile à été invoquée
        /// </summary>
        public bool DeletePending
        {
            [return: MarshalAs(UnmanagedType.U1)] get { return _in_DeletePending; }
            // U1 makes the bool marshal as a single byte when it crosses to native code. The other
            // bool members of these types use the same form.
            [param: MarshalAs(UnmanagedType.U1)] set { _in_DeletePending=value; }
        }

        /// <summary>
        /// Le nom est un repertoire
        /// </summary>
        public bool IsDirectory
        {
            [return: MarshalAs(UnmanagedType.U1)] get { return _in_IsDirectory; }
            // Setting this flag does not add the Directory bit to Attributes, and Attributes does
            // not change it, so the two can disagree.
            [param: MarshalAs(UnmanagedType.U1)] set { _in_IsDirectory=value; }
        }

    }//TGetInformation
}//Namespace
