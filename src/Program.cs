/*
 * Accepts TCP connections on loopback, reads each HTTP request head, and hands the stream with
 * that head to a TerminalHandlerPty on its own task. Ctrl+C stops accepting, and process exit
 * stops the shared terminal.
 */
using System.Net;
using System.Net.Sockets;
using VehicleHelper;

int port = args.Length > 0 ? int.Parse(args[0]) : 5000;
TcpListener listener = new(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"Human terminal listening on ws://127.0.0.1:{port}/");

CancellationTokenSource stopping = new();
Console.CancelKeyPress += (_, e) =>
{
    // Cancelling the event keeps the process alive, so the accept loop ends through the token and
    // the listener still gets stopped.
    e.Cancel = true;
    stopping.Cancel();
};
AppDomain.CurrentDomain.ProcessExit += (_, _) => TerminalHandlerPty.StopSharedTerminal();

try
{
    while (true)
    {
        TcpClient client = await listener.AcceptTcpClientAsync(stopping.Token);
        // Not awaited, so one long session never blocks further accepts.
        _ = Task.Run(() => ServeAsync(client));
    }
}
catch (OperationCanceledException)
{
    // Ctrl+C: stop accepting; the shared shell ends on exit.
}

listener.Stop();

static async Task ServeAsync(TcpClient client)
{
    try
    {
        NetworkStream stream = client.GetStream();
        string head = await ReadRequestHeadAsync(stream);
        await new TerminalHandlerPty(stream, head).Start();
    }
    catch (Exception ex)
    {
        Console.Error.WriteLine($"Connection refused: {ex.Message}");
    }
    finally
    {
        client.Dispose();
    }
}

// Reads up to and including the blank line, so that the first WebSocket frame stays unread.
static async Task<string> ReadRequestHeadAsync(NetworkStream stream)
{
    string head = string.Empty;
    byte[] one = new byte[1];
    // Reads one byte at a time; if the stream closes first, the partial head, possibly empty, is
    // returned.
    while (!head.EndsWith("\r\n\r\n", StringComparison.Ordinal) && await stream.ReadAsync(one) == 1)
        head += (char)one[0];
    return head;
}
