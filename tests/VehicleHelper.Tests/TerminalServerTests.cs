/*
 * Runs the built program as a child process on a free loopback port and talks to it with
 * hand-built WebSocket frames. The tests check the handshake, that viewers share one shell and its
 * output, resizing, replacement of an exited shell, and refusal of bad requests. ProgramFixture is
 * shared across the class's tests, so they all meet the same server and shell. Viewer keeps every
 * received message, so patterns can match text split across frames.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace VehicleHelper.Tests;

/// <summary>
/// Starts the built program on a free loopback port, as its user would.
/// </summary>
public sealed class ProgramFixture : IDisposable
{
    public int Port { get; }
    public Process Process { get; }

    public ProgramFixture()
    {
        // Port 0 lets the OS pick a free port, and the probe is stopped so the program can bind
        // it.
        TcpListener probe = new(IPAddress.Loopback, 0);
        probe.Start();
        Port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        ProcessStartInfo start = new("dotnet") { RedirectStandardOutput = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "VehicleHelper.dll"));
        start.ArgumentList.Add(Port.ToString());
        // The commands below use bash syntax such as $((...)) and {1..6000}.
        start.Environment["SHELL"] = "/bin/bash";
        Process = Process.Start(start)!;
        // Blocks until the listening line appears, so no test connects before the listener starts.
        Assert.Contains("listening", Process.StandardOutput.ReadLine());
    }

    public void Dispose()
    {
        if (!Process.HasExited)
            Process.Kill();
    }
}

/// <summary>
/// A raw WebSocket client: masked text frames out, unmasked frames in.
/// </summary>
public sealed class Viewer : IDisposable
{
    private readonly TcpClient _client;
    private readonly NetworkStream _stream;
    private readonly StringBuilder _seen = new();

    public string Head { get; }
    public string Key { get; } = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));

    public Viewer(int port, bool withKey = true)
    {
        _client = new TcpClient("127.0.0.1", port);
        _stream = _client.GetStream();
        // A read that waits more than ten seconds throws, failing the test rather than hanging it.
        _stream.ReadTimeout = 10000;
        string request = "GET / HTTP/1.1\r\nHost: 127.0.0.1\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n" +
            (withKey ? $"Sec-WebSocket-Key: {Key}\r\n" : "") + "Sec-WebSocket-Version: 13\r\n\r\n";
        _stream.Write(Encoding.ASCII.GetBytes(request));
        StringBuilder head = new();
        int b;
        // Reads byte by byte so no frame bytes are consumed; a refused connection closes with
        // nothing sent, and Head stays empty.
        while (!head.ToString().EndsWith("\r\n\r\n") && (b = _stream.ReadByte()) >= 0)
            head.Append((char)b);
        Head = head.ToString();
    }

    public void Send(string text, bool masked = true)
    {
        byte[] payload = Encoding.UTF8.GetBytes(text);
        byte[] mask = masked ? RandomNumberGenerator.GetBytes(4) : [];
        // 0x81 marks a final text frame; the second byte holds the mask bit and a 7-bit length, so
        // payloads must stay under 126 bytes.
        List<byte> frame = [0x81, (byte)((masked ? 0x80 : 0) | payload.Length)];
        frame.AddRange(mask);
        frame.AddRange(payload.Select((p, i) => masked ? (byte)(p ^ mask[i % 4]) : p));
        _stream.Write(frame.ToArray());
    }

    public string ReadMessage()
    {
        byte[] header = ReadBytes(2);
        long length = header[1] & 0x7F;
        // A length of 126 means a 2-byte length follows and 127 means an 8-byte one, both read
        // big-endian.
        if (length >= 126)
            length = ReadBytes(length == 126 ? 2 : 8).Aggregate(0L, (sum, x) => (sum << 8) | x);
        string text = Encoding.UTF8.GetString(ReadBytes((int)length));
        _seen.Append(text);
        return text;
    }

    /// <summary>Reads messages until all that was received matches the pattern.</summary>
    public Match WaitFor(string pattern)
    {
        Match match;
        while (!(match = Regex.Match(_seen.ToString(), pattern)).Success)
            ReadMessage();
        return match;
    }

    private byte[] ReadBytes(int count)
    {
        byte[] buffer = new byte[count];
        _stream.ReadExactly(buffer);
        return buffer;
    }

    public void Dispose() => _client.Dispose();
}

public class TerminalServerTests(ProgramFixture program) : IClassFixture<ProgramFixture>
{
    [Fact]
    public void ViewerTypesIntoSharedShellAndResizesIt()
    {
        using Viewer viewer = new(program.Port);
        // The expected accept value under the WebSocket standard is the SHA-1 of the key joined to
        // its fixed GUID, in base64.
        string accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(viewer.Key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
        Assert.StartsWith("HTTP/1.1 101", viewer.Head);
        Assert.Contains($"Sec-WebSocket-Accept: {accept}\r\n", viewer.Head);

        viewer.Send("echo hi-$((40+2))\r");
        viewer.WaitFor("hi-42");
        viewer.Send("{\"type\":\"resize\",\"cols\":100,\"rows\":30}");
        viewer.Send("stty size\r");
        // stty size prints rows then columns, so "30 100" shows the resize reached the shell.
        viewer.WaitFor("30 100");

        using Viewer second = new(program.Port);
        // A viewer that joins later still receives output written before it connected.
        second.WaitFor("hi-42");
        second.Send("echo shared-$((1+1))\r");
        viewer.WaitFor("shared-2");

        // Two-byte characters after one odd byte, in one write: some fall across two reads.
        viewer.Send("printf 'x%s end\\n' \"$(printf '\\303\\251%.0s' {1..6000})\"\r");
        // Octal 303 251 are the UTF-8 bytes of é, and all 6000 must arrive intact.
        Assert.Equal(new string('é', 6000), viewer.WaitFor("x(é*) end").Groups[1].Value);
    }

    [Fact]
    public void ShellThatExitedIsReplacedForTheNextViewer()
    {
        using Viewer viewer = new(program.Port);
        viewer.Send("echo first=$$=\r");
        string first = viewer.WaitFor(@"first=(\d+)=").Groups[1].Value;
        viewer.Send("exit\r");
        // Waits up to ten seconds for the shell's /proc entry to disappear.
        Assert.True(SpinWait.SpinUntil(() => !Directory.Exists($"/proc/{first}"), 10000));

        using Viewer next = new(program.Port);
        next.Send("echo next=$$=\r");
        // A different process id shows that a new shell was started.
        Assert.NotEqual(first, next.WaitFor(@"next=(\d+)=").Groups[1].Value);
    }

    [Fact]
    public void RequestWithoutKeyIsRefusedAndServerKeepsServing()
    {
        using (Viewer refused = new(program.Port, withKey: false))
            Assert.Equal("", refused.Head);

        using Viewer viewer = new(program.Port);
        Assert.StartsWith("HTTP/1.1 101", viewer.Head);
    }

    [Fact]
    public void UnmaskedFrameGetsConnectionError()
    {
        using Viewer viewer = new(program.Port);
        viewer.Send("echo nope\r", masked: false);
        // An unmasked client frame makes the server send an error message back to the viewer.
        viewer.WaitFor(@"\[terminal connection error\] ");
    }
}
