using System.Buffers;
using System.Diagnostics.CodeAnalysis;
using System.Formats.Asn1;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Diagnostics.Runtime;

namespace VehicleHelper;

public sealed class TerminalHandlerPty
{
    private const int SharedOutputLimit = 262144;

    private readonly NetworkStream _stream;
    private bool _isRunning;
    private readonly CancellationTokenSource _cts = new();
    private readonly SemaphoreSlim _sendLock = new(1, 1);
    private readonly object _outputQueueLock = new();
    private readonly TerminalSyncChunkBuffer _syncChunkBuffer = new();
    private Task _pendingSends = Task.CompletedTask;
    private static SharedPtyTerminalSession? _humanTerminalSession;
    private static readonly object SessionSync = new();
    private static readonly List<Action<string>> Subscribers = [];
    private static readonly StringBuilder SharedOutput = new();

    public TerminalHandlerPty(NetworkStream stream, string headers)
    {
        _stream = stream;
        PerformHandshake(headers);
    }

    public async Task Start()
    {
        _isRunning = true;

        AIOperationResult startResult = EnsureHumanTerminalStarted();
        if (!startResult.Success)
        {
            await SendTextFrameAsync($"\r\n[terminal start error] {startResult.Message}\r\n", _cts.Token);
            CleanUp();
            return;
        }

        try
        {
            try
            {
                IDisposable subscription;
                lock (SessionSync)
                {
                    string snapshot = GetHumanTerminalSnapshotRaw();
                    if (!string.IsNullOrEmpty(snapshot))
                        EnqueueTerminalOutput(snapshot);

                    subscription = SubscribeHumanTerminalOutput(text => EnqueueTerminalOutput(text));
                }
                using (subscription)
                    await ReceiveLoop();
            }
            catch (Exception ex) when (IsExpectedSocketClosure(ex))
            {
                // Socket closed — the viewer disconnected.
            }
            catch (Exception ex)
            {
                if (!_cts.IsCancellationRequested)
                {
                    try
                    {
                        await SendTextFrameAsync($"\r\n[terminal connection error] {ex.Message}\r\n", _cts.Token);
                    }
                    catch
                    {
                        // Connection already gone.
                    }
                }
            }
        }
        finally
        {
            CleanUp();
        }
    }

    private static AIOperationResult EnsureHumanTerminalStarted()
    {
        try
        {
            lock (SessionSync)
            {
                if (_humanTerminalSession is { IsRunning: true })
                {
                    return new AIOperationResult
                    {
                        Success = true,
                        Message = "Human terminal already running."
                    };
                }

                _humanTerminalSession?.Dispose();
                _humanTerminalSession = new SharedPtyTerminalSession(AppendHumanTerminalOutput);
                _humanTerminalSession.Start();
                return new AIOperationResult
                {
                    Success = true,
                    Message = "Human terminal started."
                };
            }
        }
        catch (Exception ex)
        {
            return new AIOperationResult
            {
                Success = false,
                Message = ex.Message
            };
        }
    }

    public static void StopSharedTerminal()
    {
        lock (SessionSync)
        {
            _humanTerminalSession?.Dispose();
            _humanTerminalSession = null;
        }
    }

    private static void AppendHumanTerminalOutput(string text)
    {
        if (string.IsNullOrEmpty(text))
            return;

        Action<string>[] sinks;
        lock (SessionSync)
        {
            SharedOutput.Append(text);
            if (SharedOutput.Length > SharedOutputLimit)
                SharedOutput.Remove(0, SharedOutput.Length - SharedOutputLimit);
            sinks = [.. Subscribers];
        }

        foreach (Action<string> sink in sinks)
        {
            try { sink(text); } catch { /* one bad consumer can't poison the rest */ }
        }
    }

    private static string GetHumanTerminalSnapshotRaw()
    {
        lock (SessionSync) return SharedOutput.ToString();
    }

    private static IDisposable SubscribeHumanTerminalOutput(Action<string> outputSink)
    {
        lock (SessionSync) Subscribers.Add(outputSink);
        return new Subscription(outputSink);
    }

    private sealed class Subscription(Action<string> outputSink) : IDisposable
    {
        private bool _disposed;
        public void Dispose()
        {
            if (_disposed) return;
            lock (SessionSync) Subscribers.Remove(outputSink);
            _disposed = true;
        }
    }

    private static void WriteHumanTerminalInput(string input)
    {
        lock (SessionSync)
        {
            if (_humanTerminalSession == null)
                return;
            _humanTerminalSession.Write(input);
        }
    }

    private static void ResizeHumanTerminal(int cols, int rows)
    {
        lock (SessionSync)
        {
            if (_humanTerminalSession == null)
                return;
            _humanTerminalSession.Resize(cols, rows);
        }
    }

    private void PerformHandshake(string headers)
    {
        string? secWebSocketKey = null;
        string[] headerLines = headers.Split(["\r\n", "\n"], StringSplitOptions.RemoveEmptyEntries);
        foreach (string header in headerLines)
        {
            if (header.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase))
            {
                secWebSocketKey = header["Sec-WebSocket-Key:".Length..].Trim();
                break;
            }
        }

        if (string.IsNullOrEmpty(secWebSocketKey))
            throw new InvalidOperationException("Sec-WebSocket-Key not found in headers");

        string acceptKey = ComputeWebSocketAcceptKey(secWebSocketKey);
        string response =
            "HTTP/1.1 101 Switching Protocols\r\n" +
            "Upgrade: websocket\r\n" +
            "Connection: Upgrade\r\n" +
            $"Sec-WebSocket-Accept: {acceptKey}\r\n\r\n";
        using StreamWriter writer = new(_stream, Encoding.ASCII, bufferSize: 1024, leaveOpen: true) { AutoFlush = true };
        writer.Write(response);
    }

    private static string ComputeWebSocketAcceptKey(string secWebSocketKey)
    {
        using SHA1 sha1 = SHA1.Create();
        byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(secWebSocketKey + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11"));
        return Convert.ToBase64String(hash);
    }

    private async Task ReceiveLoop()
    {
        while (_isRunning && !_cts.IsCancellationRequested && _stream.CanRead)
        {
            WebSocketFrame frame = await ReadWebSocketFrameAsync(_cts.Token);
            if (frame.Opcode == WebSocketOpcode.Close)
            {
                _isRunning = false;
                break;
            }

            if (frame.Opcode is WebSocketOpcode.Text or WebSocketOpcode.Binary)
            {
                if (frame.Payload.Length == 0)
                    continue;

                if (TryHandleControlMessage(frame.Payload))
                    continue;

                string input = Encoding.UTF8.GetString(frame.Payload);
                try
                {
                    WriteHumanTerminalInput(input);
                }
                catch (Exception ex)
                {
                    await SendTextFrameAsync($"\r\n[terminal input error] {ex.Message}\r\n", _cts.Token);
                }
            }
        }
    }

    private static bool TryHandleControlMessage(byte[] payload)
    {
        try
        {
            string text = Encoding.UTF8.GetString(payload);
            if (!text.Contains("\"type\":\"resize\"", StringComparison.Ordinal))
                return false;

            ResizeMessage? message = JsonSerializer.Deserialize<ResizeMessage>(text);
            if (message?.type != "resize")
                return false;

            ResizeHumanTerminal(message.cols, message.rows);
            return true;
        }
        catch
        {
            return false;
        }
    }

    private static bool IsExpectedSocketClosure(Exception ex) =>
        ex is EndOfStreamException or ObjectDisposedException ||
        ex is IOException { InnerException: SocketException or ObjectDisposedException } ||
        ex is SocketException;

    private async Task<WebSocketFrame> ReadWebSocketFrameAsync(CancellationToken cancellationToken)
    {
        byte[] headerBuffer = new byte[2];
        int headerBytesRead = await ReadExactlyAsync(_stream, headerBuffer, 0, 2, cancellationToken);
        if (headerBytesRead != 2)
            throw new EndOfStreamException("Incomplete WebSocket frame header.");

        bool isFinal = (headerBuffer[0] & 0b1000_0000) != 0;
        WebSocketOpcode opcode = (WebSocketOpcode)(headerBuffer[0] & 0b0000_1111);
        bool isMasked = (headerBuffer[1] & 0b1000_0000) != 0;
        long payloadLength = headerBuffer[1] & 0b0111_1111;

        if (!isMasked)
            throw new ProtocolViolationException("Received unmasked frame from client.");

        if (payloadLength == 126)
        {
            byte[] lengthBytes = new byte[2];
            await ReadExactlyAsync(_stream, lengthBytes, 0, 2, cancellationToken);
            Array.Reverse(lengthBytes);
            payloadLength = BitConverter.ToUInt16(lengthBytes, 0);
        }
        else if (payloadLength == 127)
        {
            byte[] lengthBytes = new byte[8];
            await ReadExactlyAsync(_stream, lengthBytes, 0, 8, cancellationToken);
            Array.Reverse(lengthBytes);
            payloadLength = (long)BitConverter.ToUInt64(lengthBytes, 0);
        }

        if (payloadLength < 0 || payloadLength > Array.MaxLength)
            throw new ProtocolViolationException("WebSocket frame payload length is out of range.");

        byte[] maskKey = new byte[4];
        await ReadExactlyAsync(_stream, maskKey, 0, 4, cancellationToken);

        byte[] payload = await ReadPayloadAsync(_stream, (int)payloadLength, cancellationToken);
        for (int i = 0; i < payload.Length; i++)
            payload[i] ^= maskKey[i % 4];

        return new WebSocketFrame
        {
            IsFinal = isFinal,
            Opcode = opcode,
            Payload = payload
        };
    }

    private static async Task<byte[]> ReadPayloadAsync(Stream stream, int length, CancellationToken cancellationToken)
    {
        if (length == 0)
            return Array.Empty<byte>();

        // Grow with the bytes actually received rather than the length the frame header claims.
        byte[] chunk = new byte[Math.Min(length, 65536)];
        using MemoryStream buffer = new(chunk.Length);
        int remaining = length;
        while (remaining > 0)
        {
            int wanted = Math.Min(remaining, chunk.Length);
            int read = await ReadExactlyAsync(stream, chunk, 0, wanted, cancellationToken);
            buffer.Write(chunk, 0, read);
            if (read < wanted)
                throw new EndOfStreamException("Incomplete WebSocket frame payload.");
            remaining -= read;
        }

        return buffer.ToArray();
    }

    private static async Task<int> ReadExactlyAsync(Stream stream, byte[] buffer, int offset, int count, CancellationToken cancellationToken)
    {
        int totalBytesRead = 0;
        while (totalBytesRead < count)
        {
            cancellationToken.ThrowIfCancellationRequested();
            int bytesRead = await stream.ReadAsync(buffer.AsMemory(offset + totalBytesRead, count - totalBytesRead), cancellationToken);
            if (bytesRead == 0)
                return totalBytesRead;
            totalBytesRead += bytesRead;
        }

        return totalBytesRead;
    }

    private async Task SendTextFrameAsync(string text, CancellationToken cancellationToken)
    {
        if (!_isRunning || !_stream.CanWrite || string.IsNullOrEmpty(text))
            return;

        byte[] payload = Encoding.UTF8.GetBytes(text);
        await SendWebSocketFrameAsync(payload, WebSocketOpcode.Text, cancellationToken);
    }

    private void EnqueueTerminalOutput(string text)
    {
        if (string.IsNullOrEmpty(text))
            return;

        lock (_outputQueueLock)
        {
            string[] payloads = _syncChunkBuffer.Push(text);
            if (payloads.Length == 0)
                return;

            _pendingSends = _pendingSends.ContinueWith(
                _ => SendQueuedPayloadsAsync(payloads),
                CancellationToken.None,
                TaskContinuationOptions.None,
                TaskScheduler.Default).Unwrap();
        }
    }

    private async Task SendQueuedPayloadsAsync(string[] payloads)
    {
        try
        {
            foreach (string payload in payloads)
                await SendTextFrameAsync(payload, _cts.Token);
        }
        catch
        {
            _isRunning = false;
            TryCancel();
        }
    }

    private async Task SendWebSocketFrameAsync(byte[] payload, WebSocketOpcode opcode, CancellationToken cancellationToken)
    {
        await _sendLock.WaitAsync(cancellationToken);
        try
        {
            if (!_stream.CanWrite)
                return;

            using MemoryStream ms = new();
            byte firstByte = (byte)(0x80 | (byte)opcode); // FIN = 1, opcode
            ms.WriteByte(firstByte);

            if (payload.Length <= 125)
            {
                ms.WriteByte((byte)payload.Length);
            }
            else if (payload.Length <= 65535)
            {
                ms.WriteByte(126);
                ms.WriteByte((byte)((payload.Length >> 8) & 0xFF));
                ms.WriteByte((byte)(payload.Length & 0xFF));
            }
            else
            {
                ms.WriteByte(127);
                ulong len = (ulong)payload.Length;
                for (int i = 7; i >= 0; i--)
                    ms.WriteByte((byte)((len >> (8 * i)) & 0xFF));
            }

            ms.Write(payload, 0, payload.Length);

            byte[] frameBytes = ms.ToArray();
            await _stream.WriteAsync(frameBytes, 0, frameBytes.Length, cancellationToken);
            await _stream.FlushAsync(cancellationToken);
        }
        finally
        {
            _sendLock.Release();
        }
    }

    private void TryCancel()
    {
        try { _cts.Cancel(); } catch { }
    }

    private void CleanUp()
    {
        _isRunning = false;
        TryCancel();
        try { _stream.Close(); } catch { }
        try { _stream.Dispose(); } catch { }
        try { _cts.Dispose(); } catch { }
        try { _sendLock.Dispose(); } catch { }
    }

    private enum WebSocketOpcode
    {
        Continuation = 0x0,
        Text = 0x1,
        Binary = 0x2,
        Close = 0x8,
        Ping = 0x9,
        Pong = 0xA
    }

    private sealed class WebSocketFrame
    {
        public bool IsFinal { get; set; }
        public WebSocketOpcode Opcode { get; set; }
        public byte[] Payload { get; set; } = Array.Empty<byte>();
    }

    private sealed class ResizeMessage
    {
        public string type { get; set; } = string.Empty;
        public int cols { get; set; }
        public int rows { get; set; }
    }
}
