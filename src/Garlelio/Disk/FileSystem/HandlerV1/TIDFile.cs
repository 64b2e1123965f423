namespace Garlelio.Disk.FileSystem.HandlerV1
{
    /// <summary>
    /// classe pour get/set file information
    /// </summary>
    public class TIDFile
    {
        /// <summary>
        /// Id1
        /// </summary>
        private uint id1;

        /// <summary>
        /// Id2
        /// </summary>
        private uint id2;

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="Id1"></param>
        /// <param name="Id2"></param>
        public TIDFile(uint Id1, uint Id2)
        {
            // The two identifiers are kept as separate 32-bit halves; both stay settable after
            // construction.
            id1 = Id1;
            id2 = Id2;
        }//TIDFile

        /// <summary>
        /// Property Id1
        /// </summary>
        public uint o_Id1
        {
            // Setters let a handler fill in the identifiers after the object is created.
            get { return id1; }
            set { id1 = value; } 
        }//o_Id1

        /// <summary>
        /// Property Id2
        /// </summary>
        public uint o_Id2
        {
            get { return id2; }
            set { id2 = value; } 
        }//o_Id2
    }//TIDFile
}//Namespace
