/*
 * Collects EventHandler callbacks in one process-wide stack and runs them when the application
 * domain unloads or the process exits. The static constructor builds the single instance, and its
 * constructor subscribes SingletonDomainUnload to both events. AddHandler pushes handlers under a
 * shared lock, and the unload handler walks the stack under the same lock, so a handler cannot be
 * added while the handlers are being run. A Stack enumerates from the top, so the most recently
 * added handler runs first.
 */
using System;
using System.Collections;

namespace d
{
    internal class ModuleUninitializer : Stack
    {
        /// <summary>
        /// The one lock shared by AddHandler and SingletonDomainUnload.
        /// </summary>
        static object @lock = new object();
        internal static ModuleUninitializer _ModuleUninitializer;
        [System.Security.SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            bool lockTaken = false;
            // Marks the following try as a constrained execution region, so the finally that
            // releases the lock is prepared in advance.
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
                // lockTaken reports whether the lock was really taken, so the finally block
                // releases it only in that case.
                System.Threading.Monitor.Enter(@lock, ref lockTaken);
                // Prepares the handler ahead of time, so it is ready to run during unload.
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareDelegate(handler);
                Push(handler);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(@lock);
                }
            }
        }
        [System.Security.SecurityCritical]
        static ModuleUninitializer()
        {
            _ModuleUninitializer = new ModuleUninitializer();
        }
        [System.Security.SecuritySafeCritical]
        private ModuleUninitializer()
        {
            EventHandler handler = new EventHandler(SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }
        [System.Security.SecurityCritical]
        [System.Runtime.ConstrainedExecution.PrePrepareMethod]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            bool lockTaken = false;
            try
            {
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
                System.Threading.Monitor.Enter(@lock, ref lockTaken);
                var en = this.GetEnumerator();
                // Handlers run in reverse order of registration; if one throws, the rest are
                // skipped and the finally still releases the lock.
                while (en.MoveNext())
                {
                    ((EventHandler)en.Current).Invoke(source, arguments);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(@lock);
                }
            }
        }
    }
}
