using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Garlelio.Disk.FileSystem.HandlerV1
{
    /// <summary>
    /// Class TPSetList1
    /// </summary>
    public class TPSetList1
    {
        /// <summary>
        /// dwFileAttributes du fichier
        /// </summary>
        private uint dwFileAttributes;

        /// <summary>
        /// Date de création du fichier
        /// </summary>
        private DateTime ftCreationTime;

        /// <summary>
        /// Date du dernier accès au fichier
        /// </summary>
        private DateTime ftLastAccessTime;

        /// <summary>
        /// Date de la dernière écriture
        /// </summary>
        private DateTime ftLastWriteTime;

        /// <summary>
        /// Taille supérieure
        /// </summary>
        private uint nFileSizeHigh;

        /// <summary>
        /// Taille inférieure
        /// </summary>
        private uint nFileSizeLow;

        /// <summary>
        /// Nom du fichier
        /// </summary>
        private string cFileName;

        /// <summary>
        /// Nom abrégé
        /// </summary>
        private string cAlternateFileName;


        /// <summary>
        /// Constructeur pour part de verify
        /// </summary>
        /// <param name="isdirectory"></param>
        /// <param name="_cFileName"></param>
        public TPSetList1([MarshalAs(UnmanagedType.U1)] bool isdirectory, string _cFileName)
        {
            // The directory flag is combined with the normal-file bit: a directory gives 0x90, a
            // file gives 0x80. The three time fields are left at their defaults.
            dwFileAttributes=(uint)((isdirectory ? FileAttributes.Directory : 0) | FileAttributes.Normal);
            nFileSizeHigh = 0;
            nFileSizeLow = 0;
            cFileName = _cFileName;
            // This constructor copies the long name into the short-name field as well, so both
            // slots hold the same text when it fits the short-name slot.
            cAlternateFileName = _cFileName;
        }

        /// <summary>
        /// Constructeur pour readfile
        /// </summary>
        /// <param name="isdirectory"></param>
        /// <param name="_ftCreationTime"></param>
        /// <param name="_nFileSizeHigh"></param>
        /// <param name="_nFileSizeLow"></param>
        /// <param name="_cFileName"></param>
        public TPSetList1([MarshalAs(UnmanagedType.U1)] bool isdirectory, DateTime _ftCreationTime, uint _nFileSizeHigh, uint _nFileSizeLow, string _cFileName)
        {
            // Same attribute rule as above; only the creation time is set, and the short name
            // stays null, so completeinterne leaves it empty.
            dwFileAttributes = (uint)((isdirectory ? FileAttributes.Directory : 0) | FileAttributes.Normal);
            ftCreationTime = _ftCreationTime;
            nFileSizeHigh = _nFileSizeHigh;
            nFileSizeLow = _nFileSizeLow;
            cFileName = _cFileName;
        }

        /// <summary>
        /// Constructeur court
        /// </summary>
        /// <param name="_dwFileAttributes"></param>
        /// <param name="_ftCreationTime"></param>
        /// <param name="_nFileSizeHigh"></param>
        /// <param name="_nFileSizeLow"></param>
        /// <param name="_cFileName"></param>
        public TPSetList1(uint _dwFileAttributes, DateTime _ftCreationTime, uint _nFileSizeHigh, uint _nFileSizeLow, string _cFileName)
        {
            // These attributes are taken as raw bits with no check.
            dwFileAttributes = _dwFileAttributes;
            ftCreationTime = _ftCreationTime;
            nFileSizeHigh = _nFileSizeHigh;
            nFileSizeLow = _nFileSizeLow;
            cFileName = _cFileName;
        }

        /// <summary>
        /// Constructeur complet
        /// </summary>
        /// <param name="_dwFileAttributes"></param>
        /// <param name="_ftCreationTime"></param>
        /// <param name="_ftLastAccessTime"></param>
        /// <param name="_ftLastWriteTime"></param>
        /// <param name="_nFileSizeHigh"></param>
        /// <param name="_nFileSizeLow"></param>
        /// <param name="_cFileName"></param>
        /// <param name="_cAlternateFileName"></param>
        public TPSetList1(uint _dwFileAttributes, DateTime _ftCreationTime, DateTime _ftLastAccessTime, DateTime _ftLastWriteTime, uint _nFileSizeHigh, uint _nFileSizeLow, string _cFileName, string _cAlternateFileName)
        {
            dwFileAttributes = _dwFileAttributes;
            ftCreationTime = _ftCreationTime;
            ftLastAccessTime = _ftLastAccessTime;
            ftLastWriteTime = _ftLastWriteTime;
            nFileSizeHigh = _nFileSizeHigh;
            nFileSizeLow = _nFileSizeLow;
            cFileName = _cFileName;
            cAlternateFileName = _cAlternateFileName;
        }

        /// <summary>
        /// Constructeur DirectoryInfo (pour LIST)
        /// </summary>
        /// <param name="ff"></param>
        public TPSetList1(DirectoryInfo ff)
        {
            // A directory is given a size of 0 and an empty short name, which completeinterne then
            // skips.
            dwFileAttributes = (uint)ff.Attributes;
            ftCreationTime = ff.CreationTimeUtc;
            ftLastAccessTime = ff.LastAccessTimeUtc;
            ftLastWriteTime = ff.LastWriteTimeUtc;
            nFileSizeHigh = 0;
            nFileSizeLow = 0;
            cFileName = ff.Name;
            cAlternateFileName = "";
        }

        /// <summary>
        /// Constructeur FileInfo (pour LIST)
        /// </summary>
        /// <param name="ff"></param>
        public TPSetList1(FileInfo ff)
        {
            dwFileAttributes = (uint)ff.Attributes;
            ftCreationTime = ff.CreationTimeUtc;
            ftLastAccessTime = ff.LastAccessTimeUtc;
            ftLastWriteTime = ff.LastWriteTimeUtc;
            // The 64-bit length is split into two halves. Example: 5,000,000,000 bytes gives High
            // = 1 and Low = 705,032,704.
            nFileSizeHigh = (uint)(ff.Length >> 32);
            nFileSizeLow = (uint)(ff.Length);
            cFileName = ff.Name;
            cAlternateFileName ="";
        }

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns>String</returns>
        public override string ToString()
        {
            // Returns the long name, which may be null.
            return cFileName;
        }//ToString

        /// <summary>
        /// WIN32_FIND_DATA
        /// </summary>
        /// <param name="out"></param>
        internal unsafe void completeinterne(_WIN32_FIND_DATAW* @out)
        {
            // The whole record is zeroed first so that any field not written below, including any
            // name that is skipped, reads as zero.
            Module1.memset(@out, 0, (uint)sizeof(_WIN32_FIND_DATAW));
            // A null or empty name, or one that does not fit the 260-character cFileName array with
            // its terminator, is skipped and keeps the zeroed buffer. The native copy is freed
            // only after wcscpy, because the record keeps its own copy.
            if (cFileName != string.Empty && cFileName != null && cFileName.Length < 260)
            {
                char* rStrW = Module1.wcs(cFileName);
                Module1.wcscpy(@out->cFileName, rStrW);
                Module1.freecsw(rStrW);
            }//if
            // A short name that does not fit its 14-character array with the terminator is skipped
            // as well.
            if (cAlternateFileName != string.Empty && cAlternateFileName != null && cAlternateFileName.Length < 14)
            {
                // The same copy-then-free order applies.
                char* rStrW = Module1.wcs(cAlternateFileName);
                Module1.wcscpy(@out->cAlternateFileName, rStrW);
                Module1.freecsw(rStrW);
            }//if
            @out->dwFileAttributes = dwFileAttributes;
            @out->nFileSizeHigh = nFileSizeHigh;
            @out->nFileSizeLow = nFileSizeLow;
            // Times that were never set are still converted, so default(DateTime) values are
            // passed to transtime as they stand.
            Module1.transtime(ftCreationTime, &@out->ftCreationTime);
            Module1.transtime(ftLastAccessTime, &@out->ftLastAccessTime);
            Module1.transtime(ftLastWriteTime, &@out->ftLastWriteTime);
        }//completeinterne
    }//TPSetList
}//Namespace
