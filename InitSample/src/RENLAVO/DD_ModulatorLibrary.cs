/*
 * Managed bindings to the native modulator library: a P/Invoke entry that creates a device
 * enumerator, a check of interface version 18, and COM interfaces for a modulator device and its
 * output channels. Callers create the enumerator and check its version before fetching devices
 * through it; channels come from a device via GetChannel. Every interface method keeps
 * PreserveSig, so each returns the native status code as an int, with zero treated as success.
 * Callers must test that code themselves.
 */
using System;
using System.Runtime.InteropServices;

namespace RENLAVO
{
    class DD_ModulatorLibrary
    {
        /// <summary>
        /// Passed to CheckVersion; CheckModulatorDeviceVersion treats any nonzero result as a
        /// mismatch and throws.
        /// </summary>
        public const uint DD_ModulatorDeviceVersion = 18;

        /// <summary>
        /// Resolved from the native library DD_ModulatorLibrary; the enumerator comes back as a COM
        /// reference in the out parameter.
        /// </summary>
        [DllImport("DD_ModulatorLibrary", EntryPoint = "CreateModulatorDeviceEnum")]
        [return: MarshalAs(UnmanagedType.I4)]
        [System.Security.SuppressUnmanagedCodeSecurity]
        public static extern int CreateModulatorDeviceEnum(out IDD_ModulatorDeviceEnum pDeviceEnum);
        
        public static void CheckModulatorDeviceVersion(IDD_ModulatorDeviceEnum ModulatorEnum)
        {
            int Result = ModulatorEnum.CheckVersion(DD_ModulatorDeviceVersion);

            if (Result != 0) throw new System.Exception("Incorrect modulator interface version");
        }
    }

    /// <summary>
    /// With InterfaceIsIUnknown the methods map to vtable slots in declaration order, so their
    /// order here must match the native interface exactly.
    /// </summary>
    [ComImport]
    [Guid("A9E38027-D458-4a5f-A160-FC102E91F371")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public interface IDD_ModulatorDevice
    {
        [PreserveSig]
        int GetID(out UInt32 DeviceID,out UInt32 BoardID);
        [PreserveSig]
        int GetChannel([In] UInt32 Channel, out IDD_ModulatorChannel pChannel);
        [PreserveSig]
        int ReadTemperature(out Int32 Sensor1,out Int32 Sensor2);
        [PreserveSig]
        int Init([In] UInt32 Symbolrate, [In] UInt32 Frequency, [In] UInt32 Flags);
        [PreserveSig]
        int SetAttenuator([In] UInt32 Value);
    }

    
    /// <summary>
    /// Same vtable rule as the device interface: reordering or inserting methods would call the
    /// wrong native entry.
    /// </summary>
    [ComImport]
    [Guid("46224EA3-F6BE-4b3a-B86C-9702E9D7692D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public interface IDD_ModulatorChannel
    {
        [PreserveSig]
        int Start();
        [PreserveSig]
        int Stop();
        [PreserveSig]
        int Pause([In] bool Pause);
        [PreserveSig]
        int ConfigureBuffers([In] UInt32 NumBuffers, [In] UInt32 BufferSize);
        /// <summary>
        /// SizeParamIndex = 1 names Length as the element count of Data for the marshaller.
        /// </summary>
        [PreserveSig]
        int PutData([In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeParamIndex = 1)] Byte[] Data, [In] UInt32 Length);
        [PreserveSig]
        int FreeSpace(out UInt32 Free);
        [PreserveSig]
        int SetRateIncrement([In] UInt32 RateIncrement);
        [PreserveSig]
        int SetModulation([In] UInt32 Modulation);
        [PreserveSig]
        int SetInputBitrate([In] UInt32 InputBitrate, [In] UInt32 Margin);
        [PreserveSig]
        int EnablePCRAdjust();
    }
}
