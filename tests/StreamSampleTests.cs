/*
 * Runs StreamSample through Run in its rng, file and sat modes and checks the calls logged on
 * stderr, the bytes written to the output file, and the errors shown when a stream cannot start.
 * Runs that would stream on without end are cut off by Run once the output file reaches the byte
 * count passed as StopAt.
 */
namespace Tests
{
    public class StreamSampleTests
    {
        [Fact]
        public void ShowsTheTemperaturesAloneOrTheUsage()
        {
            // With no arguments only the temperature line is printed; the ^ and $ anchors leave
            // room for nothing else.
            using (var run = new Run().Start(Run.StreamSample, "", 0, "DD_TEMPERATURE=6500,12800"))
                Assert.Matches(@"^ Temperature Front = 25. FPGA = 50.\n$", run.Stdout);
            using (var run = new Run().Start(Run.StreamSample, "play 1"))
            {
                Assert.Contains("rng <i> <QAMxx> [<runtime>]: stream channel <i> with random TS payload\n", run.Stdout);
                Assert.Contains("file <i> <QAMxx> <file> <bitrate>: stream channel <i> from file\n", run.Stdout);
                Assert.DoesNotContain(": GetChannel", run.Stderr);
            }
        }

        [Fact]
        public void RngStreamsNumberedPacketsThenStopsByItself()
        {
            using var run = new Run().Start(Run.StreamSample, "rng 3 QAM64 1");
            // The expected calls use the channel number minus one, so channel 3 becomes GetChannel
            // 2, and QAM64 is expected as SetModulation 2.
            foreach (string Call in new[] { "GetChannel 2", "ConfigureBuffers 32 65536", "SetModulation 2", "Start", "Stop" })
                Assert.Contains("DD_ModulatorLibrary: " + Call + "\n", run.Stderr);
            byte[] Data = run.Bytes;
            Assert.True((Data.Length > 0) && (Data.Length % 188 == 0), $"{Data.Length} bytes");
            int[] ContinuityCounters = new int[13];
            for (int Packet = 0; Packet < Data.Length / 188; Packet++)
            {
                // Packets cycle over 13 PIDs from 0x80 up, each with its own 4-bit continuity
                // counter that wraps at 16; packet 14, for instance, is PID 1's second packet, so
                // its header is 47 00 81 11.
                int Pid = Packet % 13;
                byte[] Header = { 0x47, 0, (byte)(0x80 + Pid), (byte)(0x10 | ContinuityCounters[Pid]) };
                Assert.Equal(Header, Data.Skip(Packet * 188).Take(4));
                ContinuityCounters[Pid] = (ContinuityCounters[Pid] + 1) & 0x0F;
            }
        }

        [Fact]
        public void FileIsSentOverAndOverAtTheAskedBitrate()
        {
            using var run = new Run();
            byte[] Input = run.WriteInput(200 * 188);
            // File playback repeats, so the run is ended once two copies of the input have been
            // written, and the first two copies must match the input byte for byte.
            run.Start(Run.StreamSample, $"file 1 QAM16 {run.Input} 19000000", 2 * Input.Length);
            Assert.Contains("DD_ModulatorLibrary: SetModulation 0\n", run.Stderr);
            Assert.Contains("DD_ModulatorLibrary: SetRateIncrement 4244744\n", run.Stderr);
            Assert.Equal(Input.Concat(Input), run.Bytes.Take(2 * Input.Length));
        }

        [Theory]
        [InlineData("3")]
        [InlineData("2,3")]
        public void SatRelaysTheTransponderToTheChannel(string Tuners)
        {
            using var run = new Run();
            byte[] Input = run.WriteInput(500 * 188);
            // The transponder is given as 11362;27500;V and is expected in the tune request scaled
            // to 11362000000 and 27500000.
            run.Start(Run.StreamSample, "sat 2 QAM256 11362;27500;V", Input.Length, "DD_RECEIVER_INPUT=" + run.Input, "DD_RECEIVER_TUNERS=" + Tuners);
            Assert.Contains(" Stream\n", run.Stdout);
            foreach (string Call in new[] { "GetChannel 1", "ConfigureBuffers 50 35344", "SetModulation 4", "SetInputBitrate 38014705 1000", "EnablePCRAdjust", "Start" })
                Assert.Contains("DD_ModulatorLibrary: " + Call + "\n", run.Stderr);
            Assert.Contains("DD_DVBLibrary: DVBS_TuneRequest 11362000000 27500000 2 1\n", run.Stderr);
            Assert.Equal(Input, run.Bytes);
        }

        [Theory]
        [InlineData("file 1 QAM16 missing.ts 19000000", "", "ERROR: ")]
        [InlineData("sat 2 QAM256 11362;27500;V", "", "ERROR: Error getting bitrate")]
        [InlineData("sat 2 QAM256 11362;27500;X", "", "ERROR: ")]
        [InlineData("sat 2 QAM256", "", "ERROR: ")]
        [InlineData("sat 11 QAM256 11362;27500;V", "", "ERROR:  Invalid channel : 11")]
        [InlineData("sat 2 QAM256 11362;27500;V", "DD_RECEIVER_TUNERS=2", "ERROR: NO Receiver found")]
        public void RefusesWhatItCannotStream(string Arguments, string Settings, string Message)
        {
            // Each Settings string holds zero or more space-separated NAME=value pairs; the
            // message must begin a line, and no Start call may be logged.
            using var run = new Run().Start(Run.StreamSample, Arguments, 0, Settings.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            Assert.Contains("\n" + Message, run.Stdout);
            Assert.DoesNotContain(": Start\n", run.Stderr);
        }
    }
}
