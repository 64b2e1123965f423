namespace Garlelio.Disk.FileSystem.HandlerV1
{
    /// <summary>
    /// Define a base class abstract for accesrules or clientrules
    /// So we define a base memoy
    /// </summary>
    public class TB
    {
        /// <summary>
        /// Remote and Param are shared by every request type that derives from this class; derived
        /// constructors fill them through base().
        /// </summary>
        private TRemoteAccess _Remote;//** MemoryBarrier base class **
        /// <summary>
        /// Remote property get/set for access file offset and file name
        /// </summary>
        public TRemoteAccess Remote
        {
            // The setter allows the target to be replaced after construction, so a handler must
            // not cache the previous value.
            get { return _Remote; }
            set { _Remote = value; }
        }

        private TParam _param;// ** MemoryBarrier base class **
        /// <summary>
        /// Param  property for get/set function like Rename, DeleteFile, RemoveDirectory, get/set attribute ...
        /// </summary>
        /// <returns>class TParam</returns>
        public TParam Param
        {
            get { return _param; }
            set { _param = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public TB()
        {
            // The parameterless constructor leaves both references null, so readers must check
            // them before use.
            _Remote = null;
            _param = null;
        }//TB

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Remote"></param>
        /// <param name="Param"></param>
        public TB(TRemoteAccess Remote,TParam Param)
        {
            // The references are kept as given, so callers that share a TRemoteAccess or TParam
            // see each other's later changes.
            _Remote = Remote;
            _param = Param;
        }//TB
    }//TB
}//Namespace
