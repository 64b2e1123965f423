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
        /// Property CreationTime
        /// </summary>
        /// <returns>DateTime</returns>
        public DateTime CreationTime
        {
            // Only CreationTime has a setter; the other two times and the attributes have none and
            // are never assigned here, so they read as default(DateTime) and no attribute flags.
            get { return _CreateTime; }
            set { _CreateTime = value; }
        }

        /// <summary>
        /// Property LastAccessTime
        /// </summary>
        /// <returns>DateTime</returns>
        public DateTime LastAccessTime
        {
            // LastAccessTime is read-only and never assigned in this class, so it returns
            // DateTime.MinValue.
            get { return _LastAccessTime; }
        }

        /// <summary>
        /// Property LastWriteTime
        /// </summary>
        /// <returns>DateTime</returns>
        public DateTime LastWriteTime
        {
            // LastWriteTime is also read-only and never assigned here, so it returns
            // DateTime.MinValue.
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
            // The attributes field is never assigned here, so this returns the value 0, with no
            // flags set.
            get { return out_FileAttributes; }
        }

    }//TSetInformation
}//Namespace
