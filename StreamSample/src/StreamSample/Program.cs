/*
 * Command-line entry point: Main opens modulator device 0 into a static field, prints two
 * temperature readings, then dispatches on the first argument to a random-data, satellite or file
 * stream on a chosen channel. The helpers parse and validate arguments, build a ModulatorChannel
 * on that shared device and hand off to its stream method, which normally does not return. Any
 * exception from parsing, device lookup or streaming reaches Main's handler, which prints only its
 * message.
 */
using System;
using System.Security;
using System.Runtime;
using System.Runtime.InteropServices;
using RENLAVO;

namespace StreamSample
{
    class Program
    {
        /// <summary>
        /// Set once by Main before any stream helper runs; each helper builds its channel from it.
        /// </summary>
        private static IDD_ModulatorDevice ModulatorDevice;
        static void Main(string[] args)
        {
            try
            {
                ModulatorDevice = GetModulatorDevice(0);
                int Sensor1 = 0;
                int Sensor2 = 0;
                ModulatorDevice.ReadTemperature(out Sensor1, out Sensor2);
                // Adding 128 before dividing by 256 rounds non-negative readings to the nearest
                // whole unit: raw 11,200 gives 11,328 / 256 = 44, not 43.
                Console.WriteLine(" Temperature Front = {0}° FPGA = {1}°", (Sensor1 + 128) / 256, (Sensor2 + 128) / 256);
                // Only the command is lowercased; parameters stay case-sensitive, so "qam64" never
                // matches a modulation name.
                string command = (args.Length > 0) ? args[0].ToLowerInvariant() : null;
                string Parameter1 = (args.Length > 1) ? args[1] : null;
                string Parameter2 = (args.Length > 2) ? args[2] : null;
                string Parameter3 = (args.Length > 3) ? args[3] : null;
                string Parameter4 = (args.Length > 4) ? args[4] : null;
                // With no command only the temperatures are shown; an unknown command prints the
                // usage.
                if (command != null)
                {
                    if (command == "rng")
                        RNGStream(Parameter1, Parameter2, Parameter3);
                    else if (command == "sat")
                        SATStream(Parameter1, Parameter2, Parameter3);
                    else if (command == "file")
                        FILEStream(Parameter1, Parameter2, Parameter3, Parameter4);
                    else
                    {
                        Console.WriteLine("rng <i> <QAMxx> [<runtime>]: stream channel <i> with random TS payload");
                        Console.WriteLine("sat <i> <QAMxx> <tune parameters>: stream channel <i> from sat");
                        Console.WriteLine("    tune parameters: <frequeny>;<symbolrate>;<polarisation>");
                        Console.WriteLine("         frequeny: transponder frequency in MHz>");
                        Console.WriteLine("         symbolrate: transponder symbolrate in kSymbols/s>");
                        Console.WriteLine("         symbolrate: transponder polarisation H or V");
                        Console.WriteLine("file <i> <QAMxx> <file> <bitrate>: stream channel <i> from file");
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR: {0}", e.Message);
            }
        }

        /// <summary>
        /// Unlike the other commands, this path defaults a missing channel to 1, returns silently
        /// for channels outside 1 to 10, and falls back to QAM16 (0) for a missing or unknown
        /// modulation; a missing run time means run forever.
        /// </summary>
        static void RNGStream(string ChannelParameter, string ModulationParameter, string RunTimeParameter)
        {
            uint ChannelNum = 1;
            if (ChannelParameter != null) ChannelNum = UInt32.Parse(ChannelParameter);
            if ((ChannelNum < 1) || (ChannelNum > 10)) return;
            int RunTime = 0;
            if (RunTimeParameter != null) RunTime = Int32.Parse(RunTimeParameter);
            // User channels 1 to 10 map to device channels 0 to 9.
            ModulatorChannel Channel = new ModulatorChannel(ChannelNum - 1, ModulatorDevice);
            uint Modulation = 0;
            if (ModulationParameter != null)
                switch (ModulationParameter)
                {
                    case "QAM16": Modulation = 0; break;
                    case "QAM32": Modulation = 1; break;
                    case "QAM64": Modulation = 2; break;
                    case "QAM128": Modulation = 3; break;
                    case "QAM256": Modulation = 4; break;
                }
            Channel.RNGStream(Modulation, RunTime);
        }

        /// <summary>
        /// The parse helpers always overwrite the initial values or throw, and the receiver is
        /// fetched only after every parameter has been accepted.
        /// </summary>
        static void SATStream(string ChannelParameter, string ModulationParameter, string TuneParameter)
        {
            uint ChannelNum = 1;
            ParseChannelNum(ChannelParameter, out ChannelNum);
			ModulatorChannel Channel = new ModulatorChannel(ChannelNum - 1, ModulatorDevice);
            uint Modulation = 0;
            ParseModulation(ModulationParameter, out Modulation);
            int Frequency, Symbolrate, Polarisation;
            ParseSatParameters(TuneParameter, out Frequency, out Symbolrate, out Polarisation);
            IDD_Receiver Receiver = GetReceiver();
            Channel.SatStream(Modulation, Receiver, Frequency, Symbolrate, Polarisation);
        }

        static void FILEStream(string ChannelParameter, string ModulationParameter, string FileParameter, string BitrateParameter)
        {
            uint ChannelNum = 1;
            ParseChannelNum(ChannelParameter, out ChannelNum);
            ModulatorChannel Channel = new ModulatorChannel(ChannelNum - 1, ModulatorDevice);
            uint Modulation = 0;
            ParseModulation(ModulationParameter, out Modulation);
            // The file stays open for the whole stream loop, which rewinds it at each end.
            System.IO.FileStream inFile = System.IO.File.OpenRead(FileParameter);
            // The bitrate is given in bit/s.
            uint Bitrate = UInt32.Parse(BitrateParameter);
            Channel.FileStream(Modulation, Bitrate, inFile);
        }

        /// <summary>
        /// Accepts 1 to 10; a null or non-numeric argument makes UInt32.Parse throw before the
        /// range check.
        /// </summary>
        private static void ParseChannelNum(string Parameter, out uint ChannelNum)
        {
            ChannelNum = UInt32.Parse(Parameter);
            if ((ChannelNum < 1) || (ChannelNum > 10))
            {
                throw new Exception(" Invalid channel : " + Parameter);
            }
        }

        /// <summary>
        /// Maps the five QAM names to 0 to 4, the same table RNGStream inlines, but rejects
        /// anything else, null included.
        /// </summary>
        private static void ParseModulation(string Parameter, out uint Modulation)
        {
            Modulation = 0;
            switch (Parameter)
            {
                case "QAM16": Modulation = 0; break;
                case "QAM32": Modulation = 1; break;
                case "QAM64": Modulation = 2; break;
                case "QAM128": Modulation = 3; break;
                case "QAM256": Modulation = 4; break;
                default:
                    throw new Exception(" Invalid modulation : " + Parameter);
            }
        }

        /// <summary>
        /// "11836;27500;V" yields Frequency 11836, Symbolrate 27500 and Polarisation 2; with two
        /// fields polarisation stays 1 (H), one or four fields are rejected, and a null parameter
        /// fails at Split.
        /// </summary>
        static void ParseSatParameters(string Parameter,
            out int Frequency, out int Symbolrate, out int Polarisation)
        {
            Frequency = 0;
            Symbolrate = 0;
            Polarisation = 1;
            string[] tuningParameters = Parameter.Split(';');
            if ((tuningParameters.Length < 2) || (tuningParameters.Length > 3))
                throw new Exception(" Invalid sat tuning parameters : " + Parameter);
            Frequency = Int32.Parse(tuningParameters[0]);
            Symbolrate = Int32.Parse(tuningParameters[1]);
            if (tuningParameters.Length > 2)
            {
                if (tuningParameters[2] == "H") Polarisation = 1;
                else if (tuningParameters[2] == "V") Polarisation = 2;
                else
                    throw new Exception(" Invalid sat tuning parameters : " + Parameter);
            }
        }

        /// <summary>
        /// Walks the enumerator from its start, releasing each skipped device, until the
        /// DeviceIndex-th one; the enumerator is released on success and failure, and the chosen
        /// device is returned unreleased for the caller to keep.
        /// </summary>
        private static IDD_ModulatorDevice GetModulatorDevice(int DeviceIndex)
        {
            IDD_ModulatorDevice Device = null;
            IDD_ModulatorDeviceEnum ModulatorEnum = null;
            try
            {
                DD_ModulatorLibrary.CreateModulatorDeviceEnum(out ModulatorEnum);
                DD_ModulatorLibrary.CheckModulatorDeviceVersion(ModulatorEnum);
                ModulatorEnum.Reset();
                int hr = 0;
                uint Fetched;
                int FoundIndex = 0;
                while (true)
                {
                    hr = ModulatorEnum.Next(1, out Device, out Fetched);
                    // Running out of devices before reaching DeviceIndex, or any nonzero result,
                    // ends the search with an exception.
                    if ((hr != 0) || (Fetched != 1))
                    {
                        throw new Exception("NO Device found");
                    }
                    if (FoundIndex == DeviceIndex) break;
                    ++FoundIndex;
                    if (Device != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(Device);
                    Device = null;
                }
            }
            catch (Exception e)
            {
                // Releases what was acquired before logging and rethrowing, so a failed lookup
                // holds no reference to the device or enumerator.
                if (Device != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(Device);
                if (ModulatorEnum != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(ModulatorEnum);
                Console.WriteLine("Card {0} Error: {1}", DeviceIndex, e.Message);
                throw e;
            }
            if (ModulatorEnum != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(ModulatorEnum);
            return Device;
        }

        /// <summary>
        /// Takes the first receiver whose tuner type reports 3, releasing each other receiver it
        /// passes, then releases the enumerator; a nonzero creation or version result, or running
        /// out of receivers, throws.
        /// </summary>
        static IDD_Receiver GetReceiver()
        {
            IDD_ReceiverEnum ReceiverEnum;
            int hr = DD_DVBLibrary.CreateReceiverEnum(out ReceiverEnum);
            if (hr != 0) throw new Exception("Can't create receiver enum");
            DD_DVBLibrary.CheckReceiverVersion(ReceiverEnum);
            IDD_Receiver Receiver;
            while (true)
            {
                uint fetched = 0;
                hr = ReceiverEnum.Next(1, out Receiver, out fetched);
                if (hr != 0 || fetched != 1) throw new Exception("NO Receiver found");
                uint TunerType = 0;
                Receiver.GetTunerType(out TunerType);
                if (TunerType == 3) break;
                System.Runtime.InteropServices.Marshal.ReleaseComObject(Receiver);
            }
            System.Runtime.InteropServices.Marshal.ReleaseComObject(ReceiverEnum);
            return Receiver;
        }
    }
}
