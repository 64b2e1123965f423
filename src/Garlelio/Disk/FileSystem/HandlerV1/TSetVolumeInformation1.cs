using System;

namespace Garlelio.Disk.FileSystem.HandlerV1
{
    /// <summary>
    /// Définit SetVolumeInformationHandler
    /// </summary>
    public class TSetVolumeInformation1 : TB
    {
        /// <summary>
        /// Nouveau nom pour le volume
        /// </summary>
        private string _name;

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="out_filename"></param>
        /// <param name="out_param"></param>
        /// <param name="newLabel"></param>
        public unsafe TSetVolumeInformation1(TRemoteAccess out_filename, TParam out_param, char* newLabel):
        base(out_filename, out_param)
        {
            // new string(char*) copies the label up to its first null character, so newLabel must
            // be null-terminated; an empty label gives an empty string.
            _name = new string(newLabel);
        }//TSetVolumeInformation1

        /// <summary>
        /// Property Name
        /// </summary>
        /// <returns>String Name</returns>
        public string Name
        {
            // Read-only; the new label is fixed at construction.
            get { return _name; }
        }//Name
    }
}
