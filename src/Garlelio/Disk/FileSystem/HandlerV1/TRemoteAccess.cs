using System;

namespace Garlelio.Disk.FileSystem.HandlerV1
{
    /// <summary>
    /// Classe pour accès distant
    /// </summary>
    public class TRemoteAccess //accessrules
    {
        /// <summary>
        /// Adresse du fichier relatif
        /// </summary>
        private string _filenamerelated;

        /// <summary>
        /// Nom du fichier
        /// </summary>
        private string _filename;

        /// <summary>
        /// Nom du fichier complet
        /// </summary>
        private string _filenamecomplet;

        /// <summary>
        /// Id du processus appelant
        /// </summary>
        private IntPtr _processid;
       
        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="FilenameRelated"></param>
        /// <param name="Filename"></param>
        public TRemoteAccess(string FilenameRelated,string Filename,string FilenameComplet,IntPtr ProcessId)
        {
            // All four values are stored unchanged, so null or empty names pass through to the
            // getters.
            _filenamerelated=FilenameRelated;
            _filename=Filename;
            _filenamecomplet=FilenameComplet;
            // The process id is stored but has no getter here, so only code inside this class can
            // read it.
            _processid = ProcessId;
        }

        /// <summary>
        /// Adresse du fichier relatif
        /// </summary>
        public string GetRelatedFileName
        {
            // Each getter returns the string passed to the constructor, and no setter exists, so
            // the names are fixed once the request is built.
            get { return _filenamerelated; }
        }

        /// <summary>
        /// Nom du fichier
        /// </summary>
        public string GetFileName
        {
            get { return _filename; }
        }

        /// <summary>
        /// Nom du fichier complet
        /// </summary>
        public string GetCompletFileName
        {
            get { return _filenamecomplet; }
        }

    }//TRemoteAccess
}//Namespace
