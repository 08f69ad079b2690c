/*
 * These xUnit tests run Program.Main end to end against a pseudo-terminal that socat creates and
 * copies into a file. Each test writes a fixed byte pattern to a fresh temp directory and passes
 * Main the port link, baud 115200, the file name and any mode arguments. It then compares the
 * captured bytes and console text with what is expected.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using SerialPortConsole;
using Xunit;

// One class, so the tests never run at once: they share the static Program.comSerial.
public class ProgramTests
{
    /// <summary>
    /// Control bytes, 0 and 255 are included so any translation or dropping of bytes would show up
    /// as a mismatch.
    /// </summary>
    static readonly byte[] Firmware = { 0, 1, 2, 10, 13, 27, 127, 128, 200, 254, 255, 10, 13, 0 };

    // Starts socat as the board on a pty link, runs the program against it and returns what arrived and what it printed.
    static (byte[] Received, string Output) Upload(string fileName, params string[] modeArgs)
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        string port = Path.Combine(dir, "ttyFW"), file = Path.Combine(dir, fileName), received = Path.Combine(dir, "received.bin");
        File.WriteAllBytes(Path.Combine(dir, "fw.bin"), Firmware);
        // -u copies one way, pty to file, and raw,echo=0 keeps the terminal from altering or
        // echoing the bytes.
        using var socat = Process.Start("socat", $"-u pty,raw,echo=0,link={port} CREATE:{received}");
        // Main needs the port link to exist before it opens the port.
        Assert.True(SpinWait.SpinUntil(() => File.Exists(port) && File.Exists(received), 5000), "socat did not start");
        var output = new StringWriter();
        Console.SetOut(output);
        // Clearing this makes each run open its own port.
        Program.comSerial = null;
        Program.Main(new[] { port, "115200", file }.Concat(modeArgs).ToArray());
        socat.Kill();
        socat.WaitForExit();
        return (File.ReadAllBytes(received), output.ToString());
    }

    [Fact]
    public void DefaultModeWritesWholeFile() => Assert.Equal(Firmware, Upload("fw.bin").Received);

    [Fact]
    public void Mode1WritesByteByByte() => Assert.Equal(Firmware, Upload("fw.bin", "1").Received);

    [Fact]
    public void Mode2WritesChunksSpreadOverSeconds()
    {
        var clock = Stopwatch.StartNew();
        Assert.Equal(Firmware, Upload("fw.bin", "2", "1", "5").Received);
        Assert.True(clock.Elapsed >= TimeSpan.FromSeconds(1), $"took {clock.Elapsed}");
    }

    [Fact]
    public void MissingFilePrintsItsNameAndSendsNothing()
    {
        var (received, output) = Upload("missing.bin");
        Assert.Contains("missing.bin", output);
        // socat creates this file at start, so an empty file, not a missing one, means nothing was
        // sent.
        Assert.Empty(received);
    }
}
