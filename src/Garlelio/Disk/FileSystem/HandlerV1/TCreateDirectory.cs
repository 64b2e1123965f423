namespace Garlelio.Disk.FileSystem.HandlerV1
{
    /// <summary>
    /// CreateDirectory
    /// </summary>
    public class TCreateDirectory : TB
    {
        /// <summary>
        /// Name
        /// </summary>
        private string _filename;

        /// <summary>
        /// TCreateDirectory class Constructor
        /// </summary>
        /// <param name="out_filename"></param>
        /// <param name="directoryname"></param>
        public unsafe TCreateDirectory(TRemoteAccess out_filename, char* directoryname): base(out_filename, null)
        {
            // Param is always null for this request; new string(char*) copies up to the first null
            // character of directoryname.
            _filename = new string(directoryname);
        }//TCreateDirectory

        /// <summary>
        /// Nom du repertoire
        /// </summary>
        /// <returns>Nom du repertoire</returns>
        public string Name
        {
            // Read-only; the directory name is fixed at construction.
            get { return _filename; }
        }//Name



    }//TCreateDirectory
}//Namespace
