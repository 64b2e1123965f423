using System;
using System.IO;

namespace Garlelio.Disk.FileSystem.HandlerV1
{
    /// <summary>
    /// Structure de données pour SetInformationFile
    /// </summary>
    public class TSetInformation: TB
    {
        /// <summary>
        /// CreationTime
        /// </summary>
        private DateTime _CreateTime;

        /// <summary>
        /// LastAccessTime
        /// </summary>
        private DateTime _LastAccessTime;

        /// <summary>
        /// LastWriteTime
        /// </summary>
        private DateTime _LastWriteTime;

        /// <summary>
        /// Constructeur: the three times arrive as FILETIMEs (UTC), the attributes as raw bits.
        /// </summary>
        internal unsafe TSetInformation(TRemoteAccess out_filename, TParam out_param, _FILETIME* creation, _FILETIME* access, _FILETIME* write, uint attributes)
            : base(out_filename, out_param)
        {
            _CreateTime = DateTime.FromFileTimeUtc(*(long*)creation);
            _LastAccessTime = DateTime.FromFileTimeUtc(*(long*)access);
            _LastWriteTime = DateTime.FromFileTimeUtc(*(long*)write);
            out_FileAttributes = (FileAttributes)attributes;
        }

        /// <summary>
        /// Property CreationTime
        /// </summary>
        /// <returns>DateTime</returns>
        public DateTime CreationTime
        {
            // Only CreationTime has a setter; the other two times and the attributes are set by the
            // constructor.
            get { return _CreateTime; }
            set { _CreateTime = value; }
        }

        /// <summary>
        /// Property LastAccessTime
        /// </summary>
        /// <returns>DateTime</returns>
        public DateTime LastAccessTime
        {
            get { return _LastAccessTime; }
        }

        /// <summary>
        /// Property LastWriteTime
        /// </summary>
        /// <returns>DateTime</returns>
        public DateTime LastWriteTime
        {
            get { return _LastWriteTime; }
        }

        /// <summary>
        /// Attributes
        /// </summary>
        private FileAttributes out_FileAttributes;

        /// <summary>
        /// Property Attributes
        /// </summary>
        /// <returns>FileAttributes</returns>
        public FileAttributes Attributes
        {
            get { return out_FileAttributes; }
        }

    }//TSetInformation
}//Namespace
