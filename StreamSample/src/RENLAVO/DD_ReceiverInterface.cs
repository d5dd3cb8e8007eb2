/*
 * Declares the COM interfaces of the receiver library: an enumerator handing out IDD_Receiver
 * objects, the receiver with tuning, status and transport-stream read methods, and monitor and
 * common-interface types. As with the modulator interfaces, declaration order fixes the vtable
 * slots and PreserveSig returns each HRESULT as an int. SatStream calls Init, Run, a DVB-S tune
 * request and GetBitrate before pulling data through GetTSData.
 */
using System;
using System.Security;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace RENLAVO
{
    [ComImport]
    [Guid("55C88EE2-DBFC-4a4a-BB9E-D1BFC8DF0082")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [SuppressUnmanagedCodeSecurity]
    public interface IDD_Receiver
    {
        /// <summary>
        /// The marshaller turns the LPWStr out value into a managed string and frees the native
        /// buffer with CoTaskMemFree.
        /// </summary>
        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetDisplayName([Out, MarshalAs(UnmanagedType.LPWStr)] out string ppName);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetFriendlyName([Out, MarshalAs(UnmanagedType.LPWStr)] out string ppName);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetOption([In] uint Option, [In] uint Value);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Init();

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Destroy();

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetTunerType([Out] out uint pTunerType);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Run();

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Stop();

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int DVBT_TuneRequest([In] long Frequency, [In] int Bandwidth);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int DVBC_TuneRequest([In] long Frequency, [In] int Modulation, [In] int Symbolrate);

        /// <summary>
        /// SatStream passes Frequency in Hz and Symbolrate in symbols/s, fixes Source at 1, and
        /// gives Polarisation 1 for H or 2 for V as parsed by Program.
        /// </summary>
        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int DVBS_TuneRequest([In] long Frequency, [In] int Symbolrate, [In] int Polarisation, [In] int Source);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int DVBS_LNBParameter([In] long LowOscillator, [In] long HighOscillator, [In] long SwitchFrequency);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int DVBS_SendDiSEqC([In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeParamIndex = 1)] byte[] Message, [In] uint Length);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetLockStatus([Out] out bool pLocked);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetSignalQuality([Out] out int pQuality);

        /// <summary>
        /// BufferSize is the capacity of Buffer and ReturnedLength the bytes written; SatStream
        /// forwards any nonzero ReturnedLength even when the result has its failure bit set.
        /// </summary>
        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetTSData([Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeParamIndex = 1)] byte[] Buffer, [In] uint BufferSize, [In] uint Timeout, [Out] out uint ReturnedLength);

        /// <summary>
        /// Two overloads share this name, each with its own vtable slot: this one reports how many
        /// common interfaces exist, the next fetches one by Index.
        /// </summary>
        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetCommonInterface([Out] out uint pNumCommonInterfaces);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetCommonInterface([In] uint Index, [Out] out IDD_CommonInterface CommonInterface);

        /// <summary>
        /// SizeParamIndex 0 ties the Values array to nValues, so the array must hold at least
        /// nValues shorts; nValuesReturned reports how many were filled.
        /// </summary>
        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetIQValues([In] uint nValues, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I2, SizeParamIndex = 0)] short[] Values, [Out] out uint nValuesReturned);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetSignalToNoise([Out] out float SignalToNoise);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetBitErrorRate([Out] out float BitErrorRate);

        /// <summary>
        /// SatStream reads this right after tuning and treats a zero bitrate as failure, since it
        /// feeds SetInputBitrate.
        /// </summary>
        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetBitrate([Out] out uint Bitrate);
    }

    [ComImport]
    [Guid("8AB9DECF-91A7-4996-8FD3-FA9BEF4FF739")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [SuppressUnmanagedCodeSecurity]
    public interface IDD_TransportStreamMonitor
    {
        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int CaptureData([In] bool Reset);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetPacketCount([Out] out int pPacketCount);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetErrorCount([Out] out int pErrorCount);
    }


    /// <summary>
    /// Declares no methods, so managed code can only hold, pass on or release a reference to it.
    /// </summary>
    [ComImport]
    [Guid("9B9DD61B-B151-4124-9B09-F91623D977F7")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [SuppressUnmanagedCodeSecurity]
    public interface IDD_CommonInterface
    {
    }


    [ComImport]
    [Guid("69506A86-4556-40b3-97EE-8430E4338B1C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [SuppressUnmanagedCodeSecurity]
    public interface IDD_ReceiverEnum
    {
        /// <summary>
        /// GetReceiver throws unless this returns 0 for version 4.
        /// </summary>
        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int CheckVersion([In] uint Version);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Reset();

        /// <summary>
        /// Same fetch pattern as the modulator enumerator; callers fetch one receiver with
        /// cReceivers = 1.
        /// </summary>
        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Next([In] uint cReceivers, [Out] out IDD_Receiver ppReceivers, [Out] out uint pcFetched);
    }
}
