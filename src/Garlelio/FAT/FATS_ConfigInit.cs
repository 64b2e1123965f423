/*
 * Holds configuration values: a password, a label, a volume identifier, an exception switch and a
 * packed flags word. Encipher and SensitiveCaseFile have no fields of their own and are read and
 * written as single bits of that word. GetFlags returns the whole word, including bits no property
 * here changes.
 */
namespace Garlelio.FAT
{
    using System;
    using System.Runtime.InteropServices;

    public class FATS_ConfigInit
    {
        /// <summary>
        /// Bit 0 backs Encipher and bit 2 backs SensitiveCaseFile. The other bits stay as the
        /// constructor sets them.
        /// </summary>
        private uint flags;
        private string password;
        private string label;
        private uint idVolume;
        private bool _exception;
        public FATS_ConfigInit()
        {
            // 0x54 sets bits 2, 4 and 6, so SensitiveCaseFile starts true and Encipher starts
            // false.
            flags = 0x54u;
            // Password and label start as an empty string, not null.
            string str = "";
            password = str;
            label = str;
            idVolume = 0;
            _exception = false;
        }

        public uint GetFlags()
        {
            return this.flags;
        }

        public string Password
        {
            get
            {
                return this.password;
            }
            set
            {
                this.password = value;
            }
        }
        public uint IDVolume
        {
            get
            {
                return this.idVolume;
            }
            set
            {
                this.idVolume = value;
            }
        }
        public string Label
        {
            get
            {
                return this.label;
            }
            set
            {
                this.label = value;
            }
        }
        public bool Encipher
        {
            // The U1 attributes marshal these bools as one byte when they pass through interop.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return ((flags & 1) != 0);
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                // Bit 0 is cleared first so the result depends only on value; for example, 0x55
                // becomes 0x54, and turns back into 0x55 if value is true.
                uint num = flags & 0xfffffffeu;
                if (value)
                {
                    num |= 1;
                }
                flags = num;
            }
        }
        public bool Exception
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this._exception;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this._exception = value;
            }
        }
        public bool SensitiveCaseFile
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return ((this.flags >> 2) & 1) != 0;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                // 4294967291 is 0xFFFFFFFB, which clears only bit 2. From the default 0x54, a
                // false value leaves 0x50.
                uint num = this.flags & 4294967291u;
                if (value)
                {
                    num |= 4;
                }
                this.flags = num;
            }
        }
    }
}
