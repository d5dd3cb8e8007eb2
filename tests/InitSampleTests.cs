/*
 * Runs InitSample through Run and checks its stdout and the calls logged on stderr: a good start,
 * bad arguments refused before any Init call, and no card found.
 */
namespace Tests
{
    public class InitSampleTests
    {
        [Fact]
        public void SetsFrequencyAndAttenuationAndListsTheChannels()
        {
            using var run = new Run().Start(Run.InitSample, "122 5");
            Assert.Contains(" Temperature Front = 26", run.Stdout);
            Assert.Contains(" FPGA = 40", run.Stdout);
            Assert.Contains("DD_ModulatorLibrary: Init 6900000 122000000 0\n", run.Stderr);
            Assert.Contains("DD_ModulatorLibrary: SetAttenuator 5\n", run.Stderr);
            // Exactly ten Channel lines; the loop expects channel 1 at the given 122 MHz through
            // channel 10 at 122 + 9 * 8 = 194 MHz, numbers padded to width 2.
            Assert.Equal(10, run.Stdout.Split('\n').Count(Line => Line.StartsWith("Channel")));
            for (int i = 0; i < 10; i++)
                Assert.Contains($"Channel {i + 1,2} -> Frequency {122 + i * 8} MHz\n", run.Stdout);
        }

        [Theory]
        [InlineData("118", "ERROR: Frequency 118 not valid")]
        [InlineData("898", "ERROR: Frequency 898 out of range")]
        [InlineData("122 32", "ERROR: Attenuation 32 out of range")]
        [InlineData("", "<frequency channel 1> [<output attenuation>]")]
        public void RefusesBadInputsBeforeInit(string Arguments, string Message)
        {
            using var run = new Run().Start(Run.InitSample, Arguments);
            Assert.Contains(Message + "\n", run.Stdout);
            // The arguments are checked before Init is ever called.
            Assert.DoesNotContain(": Init ", run.Stderr);
        }

        [Fact]
        public void ReportsAMissingCard()
        {
            // With DD_MODULATOR_CARDS set to 0, the whole stdout must be exactly these two error
            // lines.
            using var run = new Run().Start(Run.InitSample, "122 5", 0, "DD_MODULATOR_CARDS=0");
            Assert.Equal("Card 0 Error: NO Device found\nERROR: NO Device found\n", run.Stdout);
        }
    }
}
