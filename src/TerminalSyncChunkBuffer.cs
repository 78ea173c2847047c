namespace VehicleHelper;

/// <summary>
/// Holds back a synchronized-output frame (ESC[?2026h ... ESC[?2026l) until its end marker has
/// arrived, so that a viewer gets the frame whole in one message and never draws half of it. Text
/// outside a frame passes at once.
/// </summary>
public sealed class TerminalSyncChunkBuffer
{
    private const string BeginMarker = "\x1b[?2026h";
    private const string EndMarker = "\x1b[?2026l";

    // An open frame from its begin marker on, or a tail that may be the start of a split marker.
    private string _pending = string.Empty;
    private bool _inFrame;

    /// <summary>
    /// Returns the payloads to send now, each as one message; an empty array means nothing yet.
    /// </summary>
    public string[] Push(string text)
    {
        string data = _pending + text;
        _pending = string.Empty;
        List<string> payloads = [];
        while (data.Length > 0)
        {
            if (_inFrame)
            {
                int end = data.IndexOf(EndMarker, BeginMarker.Length, StringComparison.Ordinal);
                if (end < 0)
                {
                    _pending = data;
                    break;
                }

                end += EndMarker.Length;
                payloads.Add(data[..end]);
                data = data[end..];
                _inFrame = false;
                continue;
            }

            int begin = data.IndexOf(BeginMarker, StringComparison.Ordinal);
            int cut = begin >= 0 ? begin : data.Length - SplitMarkerLength(data);
            if (cut > 0)
                payloads.Add(data[..cut]);
            data = data[cut..];
            if (begin < 0)
            {
                _pending = data;
                break;
            }

            _inFrame = true;
        }

        return [.. payloads];
    }

    private static int SplitMarkerLength(string data)
    {
        for (int length = Math.Min(BeginMarker.Length - 1, data.Length); length > 0; length--)
        {
            if (data.EndsWith(BeginMarker[..length], StringComparison.Ordinal))
                return length;
        }

        return 0;
    }
}
