/*
 * Wraps a native FAT runtime handle (HMF) together with an error code, a license, a password and
 * an exception-mode switch that decides whether the parameter checks throw or quietly return. Both
 * constructors go through Initialize, which rejects a zero handle and turns exception mode on.
 * Both Format overloads throw at once. Dispose releases the two GCHandle fields if they are
 * allocated.
 */
using Garlelio.FAT;
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
namespace Garlelio.FAT
{
    public class FATS_Utility : IDisposable
    {
        private IntPtr HMF;
        private GCHandle ggch;
        private GCHandle ggch2;
        private bool isstream;
        private bool _exception;
        private int errorparam;
        private License _lic;
        private string _password;
        /// <summary>
        /// Throws whenever exception mode is on, with no other condition, and does nothing when it
        /// is off.
        /// </summary>
        private void ParameterLicenseRequired()
        {
            if (_exception)
                throw new FATS_ExceptionParameter("[Class FATS_Utility]Handle license is required ! For obtaining handle please using same method from class Garlelio.License_LMS.");
        }
        /// <summary>
        /// Returns true when the size is too small. For example, 64 with exceptions off returns
        /// true and 128 returns false; with exceptions on, any value below 128 throws instead.
        /// </summary>
        private bool ParameterFormatSizeIncorrect(int sizeko)
        {
            bool ret = true;
            if (sizeko >= 128)
                ret = false;
            else if (_exception == true)
                throw new FATS_ExceptionParameter("The size should be fixed upper 128Kb");
            return ret;
        }
        private void ExceptionHMFNotInitialized()
        {
            if (_exception)
                throw new FATS_ExceptionParameter("[Class FATS_Utility]HMF variable is not initialized\nPlease using static method 'Garlelio.FAT.FATS_Initializer.Init'");
        }
        /// <summary>
        /// Unlike the other helpers, this throws regardless of exception mode.
        /// </summary>
        private void ExceptionHMFEqualNull()
        {
                throw new FATS_ExceptionParameter("[Class FATS_Utility]HMF should be not null'");
        }
        private void Initialize(IntPtr HMF)
        {
            // A zero handle always ends in an exception here, so the assignments below never store
            // IntPtr.Zero through a constructor.
            if (HMF == IntPtr.Zero)
            {
                ExceptionHMFEqualNull();
            }
            this.HMF = HMF;
            // Exception mode starts on, so checks throw until a caller sets the Exception property
            // to false.
            _exception = true;
            errorparam = 0;
        }
        internal void deprecated() {
            throw new Exception("This method is deprecated please use other method");
        }
        public FATS_Utility(IntPtr _HMF,License License)
        {
            Initialize(_HMF);
            _lic = License;
        }
        /// <summary>
        /// This overload leaves the license null.
        /// </summary>
        public FATS_Utility(IntPtr _HMF)
        {
            Initialize(_HMF);
        }
        public bool Format(System.IO.Stream DataFat,bool encipher, int sizeko)
        {
            deprecated();
            return false;
        }
        public bool Format(string filename, bool encipher, int sizeko)
        {
            deprecated();
            return false;
        }
        unsafe public void* getHMF(bool triggerexceptiononerreur)
        {
            void* _hmf = HMF.ToPointer();
            // Throws only when the caller asks for it, the pointer is null and exception mode is
            // on; otherwise a null pointer is returned as is.
            if ((triggerexceptiononerreur) && (_hmf == null) && (_exception))
                ExceptionHMFNotInitialized();
            return _hmf;
        }
        public int Error
        {
            get { return errorparam; }
            set { errorparam = value; }
        }
        public License License{
            get { return _lic; }
            set { _lic = value; }
        }
        public bool Exception
        {
            get { return _exception; }
            set { _exception = value; }
        }
        unsafe public bool LicenseRequired
        {
            // Passes false, so a null handle reaches the native call without throwing here.
            get { return Module1.FATS_LicenseIsRequired(getHMF(false)); }
        }
        public IntPtr RuntimeFAT
        {
            get { return HMF; }
            // This setter skips the zero check done in Initialize.
            set { HMF = value; }
        }
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        private void FreeHandles()
        {
            if (ggch.IsAllocated) ggch.Free();
            if (ggch2.IsAllocated) ggch2.Free();
        }

        protected virtual void Dispose(bool disposing)
        {
            // Handles are freed only on the disposing path.
            if (disposing)
                FreeHandles();
        }

        public void Dispose()
        {
            Dispose(true);
            // Finalization is suppressed because the handles have already been released.
            GC.SuppressFinalize(this);
        }

    }
}
