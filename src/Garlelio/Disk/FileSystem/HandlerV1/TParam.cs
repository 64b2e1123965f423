using System;

namespace Garlelio.Disk.FileSystem.HandlerV1
{
    /// <summary>
    /// Paramètre de l'accès distant
    /// </summary>
    public class TParam
    {
        /// <summary>
        /// Libellé du disque
        /// </summary>
        private Object _disk;

        /// <summary>
        /// Nom du fichier
        /// </summary>
        private Object _file;

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="disk"></param>
        /// <param name="file"></param>
        public TParam(Object disk, Object file)
        {
            // The constructor stores both references as given, with no copy or null check, so a
            // caller may pass null for either one.
            _disk = disk;
             _file = file;
        }

        /// <summary>
        /// Property Disk
        /// </summary>
        public Object Disk
        {
            // Disk stays a plain object, so whoever reads it must know which concrete type was
            // stored.
            get { return _disk; }
            set { _disk = value; }
        }

        /// <summary>
        /// Property File
        /// </summary>
        public Object File
        {
            // File is typed as object as well; the setter lets a handler swap the target after
            // construction.
            get { return _file; }
            set { _file = value; }
        }

    }//TParam
}//NameSpace
