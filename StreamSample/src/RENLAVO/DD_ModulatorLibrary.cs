/*
 * Declares the native entry point and COM interfaces that drive the modulator hardware:
 * CreateModulatorDeviceEnum yields an enumerator, CheckModulatorDeviceVersion must pass before
 * use, Next hands out IDD_ModulatorDevice objects, and GetChannel on a device gives the
 * IDD_ModulatorChannel that streams data. Because the interfaces derive from IUnknown, each method
 * is bound to a vtable slot in declaration order, so members must not be reordered, inserted or
 * removed. PreserveSig makes every method return its HRESULT as an int instead of throwing, and
 * callers must test it themselves.
 */
using System;
using System.Security;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace RENLAVO
{
    class DD_ModulatorLibrary
    {
        [DllImport("DD_ModulatorLibrary.dll")]
        [return: MarshalAs(UnmanagedType.I4)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int CreateModulatorDeviceEnum(out IDD_ModulatorDeviceEnum pDeviceEnum);

        public const uint DD_ModulatorDeviceVersion = 18;

        /// <summary>
        /// Any nonzero result, not only failure codes, counts as a mismatch with version 18;
        /// GetModulatorDevice catches the exception only to release the enumerator and rethrow.
        /// </summary>
        public static void CheckModulatorDeviceVersion(IDD_ModulatorDeviceEnum ModulatorEnum)
        {
            int hr = ModulatorEnum.CheckVersion(DD_ModulatorDeviceVersion);
            if (hr != 0)
            {
                throw new Exception("Incorrect modulator interface version");
            }
        }
    }

    /// <summary>
    /// ModulatorChannel uses a fixed order: buffers, modulation and any rate settings first, then
    /// Start, then repeated PutData; only the random-data path calls Stop.
    /// </summary>
    [ComImport]
    [Guid("46224EA3-F6BE-4b3a-B86C-9702E9D7692D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [SuppressUnmanagedCodeSecurity]
    public interface IDD_ModulatorChannel
    {

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Start();

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Stop();

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Pause([In] bool Pause);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int ConfigureBuffers([In] uint NumBuffers, [In] uint BufferSize);

        /// <summary>
        /// Length is the byte count taken from Data; FileStream and SatStream pass counts below the
        /// array size when a read comes up short.
        /// </summary>
        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int PutData([In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeParamIndex = 1)] byte[] Data, [In] uint Length);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int FreeSpace([Out] out uint Free);

        /// <summary>
        /// FileStream passes a value on a 2^24 full scale that grows as the requested bitrate falls
        /// further below the channel maximum.
        /// </summary>
        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetRateIncrement([In] uint RateIncrement);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetModulation([In] uint Modulation);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetInputBitrate([In] uint InputBitrate, [In] uint Margin);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int EnablePCRAdjust();
    }

    [ComImport]
    [Guid("A9E38027-D458-4a5f-A160-FC102E91F371")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [SuppressUnmanagedCodeSecurity]
    public interface IDD_ModulatorDevice
    {
        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetID([Out] out uint DeviceID, [Out] out uint BoardID);

        /// <summary>
        /// Channel is zero-based; Program maps the user's 1 to 10 onto 0 to 9 before calling.
        /// </summary>
        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetChannel([In] uint Channel, [Out] out IDD_ModulatorChannel pChannel);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int ReadTemperature([Out] out int Sensor1, [Out] out int Sensor2);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Init([In] uint Symbolrate, [In] uint Frequency, [In] uint Flags);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetAttenuator([In] uint Value);
    }

    /// <summary>
    /// Enumerator in IEnumXxx style: Next fetches one device (callers pass cDevices = 1) and
    /// reports the count in pcFetched.
    /// </summary>
    [ComImport]
    [Guid("52E75674-876D-4727-970F-4DC648DC1A7B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [SuppressUnmanagedCodeSecurity]
    public interface IDD_ModulatorDeviceEnum
    {
        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int CheckVersion([In] uint Version);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Reset();

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Next([In] uint cDevices, [Out] out IDD_ModulatorDevice ppDevices, [Out] out uint pcFetched);
    }
}
