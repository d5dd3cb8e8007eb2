using System.Diagnostics;

namespace Tests
{
    // One run of a built program under mono on the stand-ins in stubs/, as the README starts it,
    // in a folder of its own that holds the modulator stand-in's output file and an input file.
    class Run : IDisposable
    {
        static readonly string Root = FindRoot();
        public static readonly string InitSample = Path.Combine(Root, "InitSample/src/InitSample/bin/Debug/net48/InitSample.exe");
        public static readonly string StreamSample = Path.Combine(Root, "StreamSample/src/StreamSample/bin/Debug/net48/StreamSample.exe");

        readonly string Folder = Directory.CreateTempSubdirectory().FullName;
        public string Output => Path.Combine(Folder, "output.ts");
        public string Input => Path.Combine(Folder, "input.ts");
        public string Stdout, Stderr;

        // Runs the program to its end, or ends it once the output file holds StopAt bytes; at
        // most a minute. Each setting is NAME=value.
        public Run Start(string Program, string Arguments, long StopAt = 0, params string[] Settings)
        {
            var Info = new ProcessStartInfo("mono") { RedirectStandardOutput = true, RedirectStandardError = true };
            Info.ArgumentList.Add(Program);
            foreach (string Argument in Arguments.Split(' ', StringSplitOptions.RemoveEmptyEntries)) Info.ArgumentList.Add(Argument);
            Info.Environment["LD_LIBRARY_PATH"] = Path.Combine(Root, "stubs");
            Info.Environment["DD_MODULATOR_OUTPUT"] = Output;
            foreach (string Setting in Settings) Info.Environment[Setting.Split('=')[0]] = Setting.Split('=', 2)[1];
            using Process Process = Process.Start(Info);
            Task<string> Out = Process.StandardOutput.ReadToEndAsync(), Err = Process.StandardError.ReadToEndAsync();
            var Clock = Stopwatch.StartNew();
            while (!Process.WaitForExit(50))
            {
                bool Done = (StopAt > 0) && File.Exists(Output) && (new FileInfo(Output).Length >= StopAt);
                if (Done || (Clock.Elapsed.TotalSeconds > 60)) Process.Kill();
            }
            Stdout = Out.Result;
            Stderr = Err.Result;
            return this;
        }

        public byte[] Bytes => File.ReadAllBytes(Output);

        public byte[] WriteInput(int Length)
        {
            byte[] Data = new byte[Length];
            new Random(Length).NextBytes(Data);
            File.WriteAllBytes(Input, Data);
            return Data;
        }

        public void Dispose() => Directory.Delete(Folder, true);

        static string FindRoot()
        {
            string Folder = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(Folder, "stubs"))) Folder = Path.GetDirectoryName(Folder);
            return Folder;
        }
    }
}
