using System.Text;
using Porta.Pty;

namespace VehicleHelper;

/// <summary>
/// The shell behind the shared terminal: the user's shell in a pseudo-terminal, whose output is
/// handed to the callback as UTF-8 text.
/// </summary>
public sealed class SharedPtyTerminalSession(Action<string> output) : IDisposable
{
    private IPtyConnection? _connection;
    private volatile bool _isRunning;

    public bool IsRunning => _isRunning;

    public void Start()
    {
        string? shell = Environment.GetEnvironmentVariable("SHELL");
        PtyOptions options = new()
        {
            Name = "VehicleHelper",
            Cols = 80,
            Rows = 24,
            Cwd = Environment.CurrentDirectory,
            App = string.IsNullOrEmpty(shell) ? "/bin/bash" : shell,
            CommandLine = [],
            Environment = new Dictionary<string, string> { ["TERM"] = "xterm-256color" }
        };

        _connection = PtyProvider.SpawnAsync(options, CancellationToken.None).GetAwaiter().GetResult();
        _isRunning = true;
        _connection.ProcessExited += (_, _) => _isRunning = false;
        _ = Task.Run(() => ReadLoopAsync(_connection.ReaderStream));
    }

    private async Task ReadLoopAsync(Stream reader)
    {
        // The decoder keeps the first bytes of a character split across two reads.
        Decoder decoder = Encoding.UTF8.GetDecoder();
        byte[] buffer = new byte[4096];
        char[] chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
        try
        {
            int read;
            while ((read = await reader.ReadAsync(buffer)) > 0)
            {
                int count = decoder.GetChars(buffer, 0, read, chars, 0);
                if (count > 0)
                    output(new string(chars, 0, count));
            }
        }
        catch (Exception ex) when (ex is IOException or ObjectDisposedException)
        {
            // The pseudo-terminal closes once the shell has gone.
        }
        finally
        {
            _isRunning = false;
        }
    }

    public void Write(string text)
    {
        if (_connection == null)
            return;
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        _connection.WriterStream.Write(bytes, 0, bytes.Length);
        _connection.WriterStream.Flush();
    }

    public void Resize(int cols, int rows) => _connection?.Resize(cols, rows);

    public void Dispose()
    {
        _isRunning = false;
        try { _connection?.Kill(); } catch { /* already gone */ }
        _connection?.Dispose();
    }
}
