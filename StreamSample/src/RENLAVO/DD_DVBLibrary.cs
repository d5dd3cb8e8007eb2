/*
 * Binds the receiver enumerator factory exported by DD_DVBLibrary.dll and checks its interface
 * version, turning any nonzero result from CheckVersion(4) into an exception, so callers check
 * right after creating the enumerator.
 */
using System;
using System.Security;
using System.Runtime;
using System.Runtime.InteropServices;

namespace RENLAVO
{
    class DD_DVBLibrary
    {
        [DllImport("DD_DVBLibrary.dll")]
        [return: MarshalAs(UnmanagedType.I4)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int CreateReceiverEnum(out IDD_ReceiverEnum pReceiverEnum);

        public const uint DD_ReceiverVersion = 4;

        public static void CheckReceiverVersion(IDD_ReceiverEnum ReceiverEnum)
        {
            int hr = ReceiverEnum.CheckVersion(DD_ReceiverVersion);
            if (hr != 0)
            {
                throw new Exception("Incorrect receiver interface version");
            }
        }
    }
}
