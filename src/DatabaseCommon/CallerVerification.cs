using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;

namespace TELRAVIK.VLM.DatabaseCommon
{
    internal static class CallerVerification
    {
        /// <summary>
        /// Throws unless the method that called the guarded method belongs to this program's own
        /// code. The guarded method must not be inlined, or its caller would be looked at instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ThrowIfCallingMethodIsNotLicensing()
        {
            // Frame 0 is this method, frame 1 the guarded method, frame 2 its caller.
            MethodBase caller = new StackFrame(2, false).GetMethod();
            if (caller == null || caller.DeclaringType?.Assembly != typeof(CallerVerification).Assembly)
            {
                throw new SecurityException("This method may only be called by the program itself.");
            }
        }
    }
}
