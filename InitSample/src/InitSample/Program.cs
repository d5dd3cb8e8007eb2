/*
 * Console tool that opens the first modulator card and prints its two temperature readings rounded
 * to whole units. Given a channel-1 frequency in MHz and an optional attenuation, it validates
 * both, initialises the card and lists the ten channel frequencies that follow. GetModulatorDevice
 * walks the native enumerator to the wanted index and hands back a device that the caller then
 * owns. Main then calls ReadTemperature, Init and SetAttenuator in that order. Any failure,
 * including a nonzero status code from the card, becomes an exception whose message Main prints
 * before returning.
 */
using System;
using System.Runtime.InteropServices;
using RENLAVO;

namespace InitSample
{
    class Program
    {
        /// <summary>
        /// Set once at the start of Main from GetModulatorDevice and used by every later call in
        /// Main.
        /// </summary>
        static IDD_ModulatorDevice ModulatorDevice;

        static void Main(string[] args)
        {            
            try
            {
                ModulatorDevice = GetModulatorDevice(0);                
                
                int Sensor1 = 0;
                int Sensor2 = 0;

                int Result = ModulatorDevice.ReadTemperature(out Sensor1, out Sensor2);
                if (Result != 0) throw new Exception(String.Format("Error {0:X8}",Result));
                
                // Adding 128 before the integer divide by 256 rounds to the nearest whole unit: a
                // reading of 6500 gives 6628/256 = 25, while 6528 gives 6656/256 = 26.
                Console.WriteLine(" Temperature Front = {0}° FPGA = {1}°",((Sensor1+128) / 256),((Sensor2+128)/256));

                if (args.Length > 0)
                {
                    // Without a second argument Att stays null, so the attenuation below keeps its
                    // default of 0.
                    String Att = (args.Length > 1)?args[1]:null;

                    uint Frequency = UInt32.Parse(args[0]);

                    // The range check runs first, so the unsigned subtraction on the next line
                    // cannot wrap below zero.
                    if ((Frequency < 114) || (Frequency > 890)) throw new Exception(String.Format("Frequency {0} out of range",Frequency));
                    // Channel 1 must lie on an 8 MHz grid that starts at 114: 122 passes because
                    // (122-114)%8 is 0, while 120 is rejected.
                    if (((Frequency-114) % 8) != 0) throw new Exception(String.Format("Frequency {0} not valid",Frequency));

                    uint Attenuation = 0;

                    if (Att != null) Attenuation = UInt32.Parse(args[1]);
                    // Only 0 to 31 is accepted; UInt32.Parse itself throws on negative or
                    // non-numeric text, and the catch below reports that.
                    if (Attenuation > 31) throw new Exception(String.Format("Attenuation {0} out of range", Attenuation));

                    // The frequency goes to the card in Hz; even the 890 MHz limit gives
                    // 890,000,000, which fits in UInt32.
                    Result = ModulatorDevice.Init(6900000,Frequency * 1000000,0);
                    if (Result != 0) throw new Exception(String.Format("Init failed {0:X8}",Result));
                    ModulatorDevice.SetAttenuator(Attenuation);                    

                    // Ten channels 8 MHz apart start at channel 1, so a start of 114 lists 114
                    // through 186.
                    for (int i = 0; i < 10;i++ )
                        Console.WriteLine("Channel {0,2} -> Frequency {1,3} MHz",i+1,Frequency+i*8);
                }
                else
                {
                    Console.WriteLine("<frequency channel 1> [<output attenuation>]");
                }
            }
            catch (Exception ex)
            {
                // For a device lookup failure, GetModulatorDevice has already printed a
                // card-specific line, so two error lines appear.
                Console.WriteLine("ERROR: {0}",ex.Message);
                
                return;
            }
        }

        /// <summary>
        /// Returns the device at DeviceIndex in enumeration order, and the caller owns that COM
        /// reference. Devices skipped on the way and the enumerator itself are released with
        /// Marshal.ReleaseComObject on both the success and the failure path.
        /// </summary>
        private static IDD_ModulatorDevice GetModulatorDevice(int DeviceIndex)
        {
            IDD_ModulatorDevice Device = null;
            IDD_ModulatorDeviceEnum ModulatorEnum = null;

            try
            {
                DD_ModulatorLibrary.CreateModulatorDeviceEnum(out ModulatorEnum);
                // The interface version must match before any enumerator method is trusted.
                DD_ModulatorLibrary.CheckModulatorDeviceVersion(ModulatorEnum);
                // Reset makes the walk start from the first device, so Index counts from zero.
                ModulatorEnum.Reset();

                int Result = 0;
                uint NumDevices = 0;
                int Index = 0;
                while (true)
                {
                    // Each call fetches one device into Device; a failure or an empty fetch
                    // before reaching DeviceIndex means the card does not exist.
                    Result = ModulatorEnum.Next(1, out Device, out NumDevices);
                    if ((Result != 0) || (NumDevices != 1)) throw new Exception("NO Device found");
                    if (Index == DeviceIndex) break;
                    Index++;
                    // Releasing each skipped device leaves only the chosen one referenced.
                    if (Device != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(Device);
                    Device = null;
                }
            }
            catch (Exception ex)
            {
                if (Device != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(Device);
                if (ModulatorEnum != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(ModulatorEnum);
                Console.WriteLine("Card {0} Error: {1}", DeviceIndex, ex.Message);
                throw ex;
            }

            if (ModulatorEnum != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(ModulatorEnum);

            return Device;
        }
    }
}
