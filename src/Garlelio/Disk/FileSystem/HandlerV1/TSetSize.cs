namespace Garlelio.Disk.FileSystem.HandlerV1
{
    /// <summary>
    /// Class TSetSize pour redimensionner le fichier
    /// </summary>
    public class TSetSize : TB
    {
        /// <summary>
        /// Nouvelle taille du fichier
        /// </summary>
        private ulong _newsize;

        /// <summary>
        /// TSetSize constructor
        /// </summary>
        /// <param name="out_filename"></param>
        /// <param name="out_param"></param>
        /// <param name="NewSize"></param>
        public TSetSize(TRemoteAccess out_filename, TParam out_param,ulong NewSize)
            : base(out_filename, out_param)
        {
            // The new size is unsigned and kept as given, so zero is a valid request and no upper
            // bound is checked here.
            _newsize = NewSize;
        }//TSetSize

        /// <summary>
        /// Nouvelle taille du fichier
        /// </summary>
        /// <returns>ulong</returns>
        public ulong Size
        {
            // Read-only, so the requested size cannot change once the request is built.
            get { return _newsize; }
        }//Size
    }//TSetSize
}//Namespace
