// Test helper written for this project: runs the AMT stand-in (stubs/AmtDevice) for the time of a test.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

// The stand-in listens on fixed ports, so tests must not run at the same time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public sealed class StandIn : IDisposable
{
    private readonly Process _process;
    private readonly StringBuilder _output = new StringBuilder();

    public StandIn(params string[] args)
    {
        // If something already accepts on the port, the wait loop below would succeed at once
        // against that other process, so the constructor refuses to start.
        if (Accepts())
            throw new InvalidOperationException("Port 16992 is already in use; another AMT stand-in is running.");
        string dll = Path.Combine(RepoRoot(), "stubs", "AmtDevice", "bin", "Debug", "net10.0", "AmtDevice.dll");
        // Each argument is wrapped in double quotes, so an argument containing a space stays one
        // argument.
        var start = new ProcessStartInfo("dotnet", "\"" + dll + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")))
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        _process = Process.Start(start);
        // Output and error events arrive on other threads, so appends lock the same builder that
        // Output reads under lock.
        _process.OutputDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
        _process.ErrorDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
        // Tries every 100 ms, giving up after 300 tries (about 30 seconds) or as soon as the
        // process exits, then stops it and reports what it printed.
        for (int i = 0; !Accepts(); i++)
        {
            if (_process.HasExited || i == 300)
            {
                Dispose();
                throw new InvalidOperationException("The AMT stand-in did not start:\n" + Output);
            }
            Thread.Sleep(100);
        }
    }

    public string Output
    {
        get { lock (_output) return _output.ToString(); }
    }

    public void Dispose()
    {
        // Dispose may run twice, for example in a using block after an explicit call, so Kill is
        // skipped once the process has exited.
        if (!_process.HasExited)
            _process.Kill();
        _process.WaitForExit(5000);
    }

    /// <summary>
    /// Returns true when a TCP connect succeeds; a refused connect throws SocketException and gives
    /// false.
    /// </summary>
    private static bool Accepts()
    {
        try
        {
            using (var client = new TcpClient())
                client.Connect("127.0.0.1", 16992);
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    private static string RepoRoot()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        // Walks upward from the test binary folder; TrimEnd makes GetDirectoryName return the
        // parent, e.g. "/r/tests/bin/" becomes "/r/tests/bin" and then "/r/tests". At the root it
        // returns null and the search throws.
        while (dir != null && !File.Exists(Path.Combine(dir, "UCT.slnx")))
            dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
        return dir ?? throw new DirectoryNotFoundException("UCT.slnx not found above " + AppDomain.CurrentDomain.BaseDirectory);
    }
}
