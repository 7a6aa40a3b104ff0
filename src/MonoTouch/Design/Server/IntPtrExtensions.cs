/*
 * Exposes an IntPtr's address as a long, the form in which native handles are stored and compared
 * here.
 */
using System;
namespace MonoTouch.Design.Server
{
    static class IntPtrExtensions
    {
        public static long ToRawInt64 (this IntPtr ptr)
        {
            unsafe {
                return (long)ptr.ToPointer ();
            }
        }
    }
}
