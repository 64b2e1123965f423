/*
 * Mutable holder for an integer X/Y position, a FamilySource number and an arbitrary User object;
 * no setter validates or converts its value.
 */
using System;

namespace Garlelio
{
    // Public Types
    public class SoluMaze_Vec
    {
        // Member Variables
        private Int32 _X;

        // Properties
        public Int32 X
        {
            get
            {
                return _X;
            }
            set
            {
                _X = value;
            }
        }

        private Int32 _Y;
        public Int32 Y
        {
            get
            {
                return _Y;
            }
            set
            {
                _Y = value;
            }
        }

        private Int32 _FamilySource;
        public Int32 FamilySource
        {
            get
            {
                return _FamilySource;
            }
            set
            {
                _FamilySource = value;
            }
        }

        /// <summary>
        /// Stored by reference and never read by this class itself, so callers may attach any
        /// object, including null.
        /// </summary>
        private Object user;
        public Object User
        {
            get
            {
                return user;
            }
            set
            {
                user = value;
            }
        }
    }
}
