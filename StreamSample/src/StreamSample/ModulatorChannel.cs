/*
 * Wraps one modulator channel and feeds it MPEG transport stream data from generated random
 * packets, a looping file, or a satellite receiver. The constructor obtains and buffers the
 * channel; each stream method sets modulation and any rate settings, calls Start, then pushes
 * buffers through PutData in a loop. Only RNGStream leaves its loop and calls Stop; the other two
 * run until the process ends or an exception escapes.
 */
using System;
using System.IO;
using RENLAVO;
using System.Security.Cryptography;

namespace StreamSample
{
	class ModulatorChannel
	{
		IDD_ModulatorChannel Channel;

		/// <summary>
		/// ChannelNum is zero-based; a GetChannel failure throws, and each channel starts with 32
		/// buffers of 65,536 bytes, which SatStream later replaces.
		/// </summary>
		public ModulatorChannel(uint ChannelNum, IDD_ModulatorDevice Device)
		{
			int hr = Device.GetChannel(ChannelNum, out Channel);
			if (hr != 0) throw new Exception(String.Format("Can't create Channel {0}", ChannelNum));
			Channel.ConfigureBuffers(32, 65536);
		}

        public void RNGStream(uint Modulation, int RunTime)
        {
            RandomNumberGenerator rng = RandomNumberGenerator.Create();

            Channel.SetModulation(Modulation);
            // 13 × 128 packets of 188 bytes is 312,832 bytes; since 1,664 packets divide evenly by
            // 13, Pid is back at 0 when each buffer ends.
            byte[] Data = new byte[13 * 128 * 188];
			int[] ContinuityCounters = new int[13];
			int[] NumberOfPackets = new int[13];
			int Pid = 0;
            long StartTicks = DateTime.Now.Ticks;
            int hr = Channel.Start();
			if (hr != 0) throw new Exception("Can't start modulator channel");
			Console.WriteLine(" PutData");
			while (true)
            {
                rng.GetBytes(Data);  
                for (int i = 0; i < Data.Length; i += 188)
                {
                    // rewrite Sync Byte, PID and Continuity Counter
                    Data[i] = 0x47;
                    // Zeroing byte 1 keeps the 13 streams on PIDs 0x80 to 0x8C; 0x10 in byte 3
                    // marks payload only, with the per-PID counter (0 to 15, wrapping) in the low
                    // nibble.
                    Data[i + 1] = 0;
                    Data[i + 2] = (byte)(Pid + 0x80);
                    Data[i + 3] = (byte)(ContinuityCounters[Pid] | 0x10);
                    ContinuityCounters[Pid] = (ContinuityCounters[Pid] + 1) & 0x0F;
                    NumberOfPackets[Pid]++;
					Pid++;
					if (Pid == ContinuityCounters.Length) Pid = 0;
				}
                hr = Channel.PutData(Data, (uint)Data.Length);
                if (hr != 0)
                    Console.WriteLine(" PutData hr = {0:X8}", hr);
                if (RunTime > 0)
                {
                    // Dividing the ticks by TimeSpan.TicksPerSecond gives whole seconds; the loop
                    // stops once more than RunTime seconds have passed, and RunTime of 0 or less
                    // runs forever.
                    int Elapsed = (int)((DateTime.Now.Ticks - StartTicks) / TimeSpan.TicksPerSecond);
                    if (Elapsed > RunTime)
                        break;
                }
            }
            Channel.Stop();
        }

        public void FileStream(uint Modulation, uint Bitrate, FileStream inFile)
        {
            Channel.SetModulation(Modulation);
            double requestedBitrate = Bitrate;
            // For QAM64 (Modulation 2) the factor is 6: 6,900,000 × 188 / 204 × 6 ≈ 38,152,941
            // bit/s.
            double maxBitrate = 6900000.0 * 188 / 204 * (Modulation + 4);
            // A bitrate of 0, or one at or above the maximum, leaves the channel's rate increment
            // unchanged.
            if ((requestedBitrate > 0) && (requestedBitrate < maxBitrate))
            {
                double fullScale = 16777216;
                // Asking 30,000,000 of that 38,152,941 bit/s gives (1 − 0.7863) × 16,777,216 ≈
                // 3,585,000.
                uint reduction = (uint)(fullScale * (1 - requestedBitrate / maxBitrate));
                Channel.SetRateIncrement(reduction);
            }
            int hr = Channel.Start();
            if (hr != 0) throw new Exception("Can't start modulator channel");
            byte[] Data = new byte[128 * 188];
            while (true)
            {
                int read = inFile.Read(Data, 0, Data.Length);
                // A short read means end of file: rewind and fill the rest of the buffer from the
                // start so the file loops with its tail kept. An empty file yields a zero-length PutData.
                if (read < Data.Length)
                {
                    inFile.Seek(0, SeekOrigin.Begin);
                    read += inFile.Read(Data, read, Data.Length - read);
                }
                hr = Channel.PutData(Data, (uint)read);
                if (hr != 0)
                    Console.WriteLine(" PutData hr = {0:X8}", hr);
            }
        }

        public void SatStream(uint Modulation, IDD_Receiver Receiver, int Frequency, int Symbolrate, int Polarisation)
        {
            Channel.SetModulation(Modulation);
            byte[] Data = new byte[128 * 188];
            // Set before Start: 50 buffers of 35,344 bytes, 188 packets each, replace the
            // constructor's setting.
            Channel.ConfigureBuffers(50, 188 * 188);
            Receiver.Init();
            Receiver.Run();
            // MHz and kSymbols/s become Hz and symbols/s; the long factor keeps, say, 11,836 MHz
            // (11,836,000,000 Hz) from overflowing int.
            Receiver.DVBS_TuneRequest(Frequency * 1000000L, Symbolrate * 1000, Polarisation, 1);
            uint Bitrate = 0;
            int hr = 0;
            hr = Receiver.GetBitrate(out Bitrate);
            if ((hr != 0) || (Bitrate == 0)) throw new Exception("Error getting bitrate");
            // The receiver's nonzero measured bitrate goes to the channel with a margin of 1000
            // before PCR adjustment is enabled.
            Channel.SetInputBitrate(Bitrate, 1000);
            Channel.EnablePCRAdjust();
            hr = Channel.Start();
            if (hr != 0) throw new Exception("Can't start modulator channel");
            Console.WriteLine(" Stream");
            uint FetchedLength;
            while (true)
            {
                hr = Receiver.GetTSData(Data, (uint)Data.Length, 500, out FetchedLength);
                // Only results with the HRESULT failure bit set are logged; any bytes returned are
                // still forwarded below.
                if ((hr & 0x80000000) != 0)
                {
                    Console.WriteLine(" {0:X8} {1}", hr, FetchedLength);
                }
                if (FetchedLength > 0)
                {
                    hr = Channel.PutData(Data, FetchedLength);
                    if (hr != 0)
                        Console.WriteLine(" PutData hr = {0:X8}", hr);
                }
            }
        }
    }
}
