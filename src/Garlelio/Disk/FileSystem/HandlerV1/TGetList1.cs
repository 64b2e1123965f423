/*
 * A listing request for one directory: its name is copied from the null-terminated characters
 * given at construction, the handler calls Add once per entry, and the entries stay in the order
 * added, reachable inside the library through Entries.
 */
using System.Collections.Generic;

namespace Garlelio.Disk.FileSystem.HandlerV1
{
    /// <summary>
    /// Listing request: the directory to list; the handler adds one TPSetList1 per entry.
    /// </summary>
    public class TGetList1 : TB
    {
        private string _directory;

        private List<TPSetList1> _entries = new List<TPSetList1>();

        public unsafe TGetList1(TRemoteAccess out_filename, TParam out_param, char* directory)
            : base(out_filename, out_param)
        {
            _directory = new string(directory);
        }

        public string Directory
        {
            get { return _directory; }
        }

        public void Add(TPSetList1 entry)
        {
            _entries.Add(entry);
        }

        internal List<TPSetList1> Entries
        {
            get { return _entries; }
        }
    }
}
