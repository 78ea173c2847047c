/*
 * Holds one settable duration per step of an X11 screen capture, from opening the display through
 * fetching, copying and converting pixels to closing it.
 */
using System.Buffers;
using System.Collections.Concurrent;
using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace VehicleHelper;

internal sealed class LinuxX11CaptureTelemetry
{
    public double OpenDisplayMs { get; set; }
    public double GetGeometryMs { get; set; }
    public double GetImageMs { get; set; }
    public double CopyPixelsMs { get; set; }
    public double ConvertPixelsMs { get; set; }
    public double CloseDisplayMs { get; set; }
}
