/*
 * Starts the example build as a child process pointed at a local server through PHOTON_SERVER,
 * writes commands to its standard input and gathers each output line into one blocking queue.
 * Expect and Screen take lines from that queue in order, so whatever one call reads is gone for
 * the next; Host, Join and Start chain these waits for the lobby, room and game steps.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit.Sdk;

/// <summary>One run of example/, fed commands on standard input as a user types them.</summary>
sealed class Game : IDisposable
{
    readonly Process process;
    readonly BlockingCollection<string> output = new();
    public string Name { get; }

    public Game(int port, string name = "Alice")
    {
        Name = name;
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll")) { RedirectStandardInput = true, RedirectStandardOutput = true };
        start.Environment["PHOTON_SERVER"] = "127.0.0.1:" + port;
        process = Process.Start(start);
        // A null line means standard output has closed; it is queued as "exited" so Expect can
        // stop at once.
        process.OutputDataReceived += (_, line) => output.Add(line.Data ?? "exited");
        process.BeginOutputReadLine();
    }

    public static int FreePort()
    {
        // Binding to port 0 makes the system pick a free port, which is read back from the
        // endpoint before the listener is released.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public Game Send(params string[] commands)
    {
        foreach (var command in commands)
            process.StandardInput.WriteLine(command);
        process.StandardInput.Flush();
        return this;
    }

    /// <summary>Reads the output up to the first line holding the text, and returns what it read.</summary>
    public string Expect(string text, int seconds = 45)
    {
        var read = new StringBuilder();
        var deadline = DateTime.Now.AddSeconds(seconds);
        // The wait is recomputed from the deadline on each take and floored at zero, since a
        // negative timeout other than -1 makes TryTake throw.
        while (output.TryTake(out var line, (int)Math.Max(0, (deadline - DateTime.Now).TotalMilliseconds)))
        {
            read.AppendLine(line);
            if (line.Contains(text))
                return read.ToString();
            if (line.StartsWith("wait timed out") || line == "exited")
                break;
        }
        throw new XunitException($"{Name}: no '{text}' in:\n{read}");
    }

    /// <summary>Waits until the screen holds the text, then returns the screen.</summary>
    public string Screen(string text = "")
    {
        Send("wait " + text, "show");
        Expect("screen at");
        var screen = new StringBuilder();
        // The screen dump runs until the first empty line; ten seconds with no line also ends it.
        while (output.TryTake(out var line, 10000) && line != "")
            screen.AppendLine(line);
        return screen.ToString();
    }

    public Game Host(string room = "R1")
    {
        Expect("Joined Lobby");
        Send("type Username " + Name, "type RoomName " + room, "click Create Room");
        Expect("Joined Room");
        return this;
    }

    public Game Join(string room = "R1")
    {
        Expect("Joined Lobby");
        Send("type Username " + Name, "wait button: " + room, "click " + room);
        Expect("Joined Room");
        return this;
    }

    public Game Start()
    {
        Send("click Start Game");
        Expect("Instantiated Player Controller");
        return this;
    }

    public static int Count(string screen, string text) => screen.Split('\n').Count(line => line.Contains(text));

    public bool Exited(int seconds) => process.WaitForExit(seconds * 1000);

    public void Dispose()
    {
        if (!process.HasExited)
            process.Kill();
    }
}
