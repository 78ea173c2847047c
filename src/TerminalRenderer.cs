using System.IO.Compression;
using System.Runtime.InteropServices;

namespace VehicleHelper;

/// <summary>
/// Rasterizes a <see cref="TerminalFrame"/> into a PNG with a managed encoder.
/// </summary>
internal static class TerminalRenderer
{
    public const int MinScale = 1;
    public const int MaxScale = 4;

    private const int CellWidth = 10;
    private const int CellHeight = 20;
    private const int ScreenBackgroundRgb = 0x101418;
    private const int DefaultForegroundRgb = 0xD0D0D0;

    private const long BoldFlag = 1L << 50;
    private const long FaintFlag = 1L << 51;
    private const long UnderlineFlag = 1L << 53;
    private const long InverseFlag = 1L << 54;
    private const long ConcealFlag = 1L << 55;
    private const long WideContinuationFlag = 1L << 56;

    /// <summary>
    /// Renders the frame to PNG bytes. <paramref name="scale" /> integer-scales the result
    /// and is clamped to <see cref="MinScale"/>..<see cref="MaxScale"/>.
    /// </summary>
    public static byte[] RenderPng(TerminalFrame frame, int scale = MinScale)
    {
        ArgumentNullException.ThrowIfNull(frame);
        scale = Math.Clamp(scale, MinScale, MaxScale);

        int width = frame.Cols * CellWidth;
        int height = frame.Rows * CellHeight;
        byte[] rgb = new byte[width * height * 3];
        FillBackground(rgb, ScreenBackgroundRgb);

        for (int row = 0; row < frame.Rows; row++)
        {
            for (int col = 0; col < frame.Cols; col++)
            {
                bool cursor = frame.CursorVisible && row == frame.CursorRow && col == frame.CursorCol;
                DrawCellBackground(rgb, width, frame.Attributes[row, col], col * CellWidth, row * CellHeight, cursor);
            }
        }

        for (int row = 0; row < frame.Rows; row++)
        {
            for (int col = 0; col < frame.Cols; col++)
            {
                bool cursor = frame.CursorVisible && row == frame.CursorRow && col == frame.CursorCol;
                DrawCellGlyph(rgb, width, frame.Cells[row, col], frame.Attributes[row, col], col * CellWidth, row * CellHeight, cursor);
            }
        }

        if (scale > 1)
            rgb = ScaleUp(rgb, ref width, ref height, scale);

        return EncodePng(rgb, width, height);
    }

    private static void ResolveColors(long attributes, bool isCursor, out int foreground, out int background)
    {
        foreground = TerminalCellAttributes.HasForeground(attributes)
            ? TerminalCellAttributes.Foreground(attributes)
            : DefaultForegroundRgb;
        background = TerminalCellAttributes.HasBackground(attributes)
            ? TerminalCellAttributes.Background(attributes)
            : ScreenBackgroundRgb;

        if (TerminalCellAttributes.Has(attributes, InverseFlag))
            (foreground, background) = (background, foreground);
        if (isCursor)
            (foreground, background) = (background, foreground);
        // Faint reads as the foreground dimmed toward the cell behind it, keeping the hue.
        if (TerminalCellAttributes.Has(attributes, FaintFlag))
            foreground = Blend(foreground, background, 0.55);
        // Concealed text takes on the cell's own color.
        if (TerminalCellAttributes.Has(attributes, ConcealFlag))
            foreground = background;
    }

    private static void DrawCellBackground(byte[] pixels, int stride, long attributes, int x, int y, bool isCursor)
    {
        ResolveColors(attributes, isCursor, out _, out int background);
        FillRect(pixels, stride, x, y, CellWidth, CellHeight, background);
    }

    private static void DrawCellGlyph(byte[] pixels, int stride, char ch, long attributes, int x, int y, bool isCursor)
    {
        // A wide glyph's right-half cell carries only the flag; the draw belongs to the lead.
        if (TerminalCellAttributes.Has(attributes, WideContinuationFlag))
            return;

        ResolveColors(attributes, isCursor, out int foreground, out _);
        bool bold = TerminalCellAttributes.Has(attributes, BoldFlag);

        if (ch != ' ' && ch != '\0')
        {
            TerminalGlyph glyph = GlyphFor(ch);
            if (glyph.IsEmpty)
                DrawPlaceholder(pixels, stride, x, y, foreground);
            else
                BlendGlyph(pixels, stride, glyph, x, y, foreground, bold);
        }

        if (TerminalCellAttributes.Has(attributes, UnderlineFlag))
        {
            int underlineWidth = TerminalCharWidth.IsWide(ch) ? CellWidth * 2 : CellWidth;
            FillRect(pixels, stride, x, y + CellHeight - 2, underlineWidth, 1, foreground);
        }
    }

    private static TerminalGlyph GlyphFor(char ch)
    {
        ReadOnlySpan<byte> bundled = TerminalConsoleFont.Glyph(ch);
        if (!bundled.IsEmpty)
            return new TerminalGlyph(bundled, cells: 1);
        return PlatformGlyphs.TryGet(ch, out TerminalGlyph rendered) ? rendered : TerminalGlyph.None;
    }

    private static void BlendGlyph(byte[] pixels, int stride, TerminalGlyph glyph, int x, int y, int color, bool bold)
    {
        int width = CellWidth * glyph.Cells;
        for (int rowIndex = 0; rowIndex < CellHeight; rowIndex++)
        {
            for (int colIndex = 0; colIndex < width; colIndex++)
            {
                int alpha = glyph.Alpha[rowIndex * width + colIndex];
                // Bold smears coverage one pixel right.
                if (bold && colIndex > 0)
                    alpha = Math.Max(alpha, glyph.Alpha[rowIndex * width + colIndex - 1]);
                if (alpha != 0)
                    BlendPixel(pixels, stride, x + colIndex, y + rowIndex, color, alpha);
            }
        }
    }

    private static void DrawPlaceholder(byte[] pixels, int stride, int x, int y, int color)
    {
        FillRect(pixels, stride, x + 1, y + 3, CellWidth - 2, 1, color);
        FillRect(pixels, stride, x + 1, y + CellHeight - 5, CellWidth - 2, 1, color);
        FillRect(pixels, stride, x + 1, y + 3, 1, CellHeight - 8, color);
        FillRect(pixels, stride, x + CellWidth - 2, y + 3, 1, CellHeight - 8, color);
    }

    private static void FillBackground(byte[] pixels, int color)
    {
        byte red = (byte)(color >> 16);
        byte green = (byte)(color >> 8);
        byte blue = (byte)color;
        for (int i = 0; i < pixels.Length; i += 3)
        {
            pixels[i] = red;
            pixels[i + 1] = green;
            pixels[i + 2] = blue;
        }
    }

    private static void FillRect(byte[] pixels, int stride, int x, int y, int w, int h, int color)
    {
        byte red = (byte)(color >> 16);
        byte green = (byte)(color >> 8);
        byte blue = (byte)color;
        int frameHeight = pixels.Length / (stride * 3);
        for (int row = y; row < y + h; row++)
        {
            if (row < 0 || row >= frameHeight) continue;
            for (int col = x; col < x + w; col++)
            {
                if (col < 0 || col >= stride) continue;
                int offset = (row * stride + col) * 3;
                pixels[offset] = red;
                pixels[offset + 1] = green;
                pixels[offset + 2] = blue;
            }
        }
    }

    private static void BlendPixel(byte[] pixels, int stride, int x, int y, int color, int alpha)
    {
        int height = pixels.Length / (stride * 3);
        if (x < 0 || x >= stride || y < 0 || y >= height)
            return;
        int offset = (y * stride + x) * 3;
        pixels[offset] = MixChannel(pixels[offset], (byte)(color >> 16), alpha);
        pixels[offset + 1] = MixChannel(pixels[offset + 1], (byte)(color >> 8), alpha);
        pixels[offset + 2] = MixChannel(pixels[offset + 2], (byte)color, alpha);
    }

    private static byte MixChannel(byte under, byte over, int alpha)
        => (byte)((over * alpha + under * (255 - alpha)) / 255);

    private static int Blend(int color, int onto, double amount)
    {
        int red = (int)(((color >> 16) & 0xFF) * amount + ((onto >> 16) & 0xFF) * (1 - amount));
        int green = (int)(((color >> 8) & 0xFF) * amount + ((onto >> 8) & 0xFF) * (1 - amount));
        int blue = (int)((color & 0xFF) * amount + (onto & 0xFF) * (1 - amount));
        return (red << 16) | (green << 8) | blue;
    }

    private static byte[] ScaleUp(byte[] pixels, ref int width, ref int height, int scale)
    {
        int newWidth = width * scale;
        int newHeight = height * scale;
        byte[] scaled = new byte[newWidth * newHeight * 3];
        for (int y = 0; y < newHeight; y++)
        {
            int sourceRow = (y / scale) * width;
            for (int x = 0; x < newWidth; x++)
            {
                int sourceOffset = (sourceRow + x / scale) * 3;
                int destinationOffset = (y * newWidth + x) * 3;
                scaled[destinationOffset] = pixels[sourceOffset];
                scaled[destinationOffset + 1] = pixels[sourceOffset + 1];
                scaled[destinationOffset + 2] = pixels[sourceOffset + 2];
            }
        }

        width = newWidth;
        height = newHeight;
        return scaled;
    }

    private static byte[] EncodePng(byte[] rgb, int width, int height)
    {
        // Each scanline is prefixed with a filter byte (0 = none); deflate does the compression.
        byte[] filtered = new byte[height * (width * 3 + 1)];
        for (int y = 0; y < height; y++)
        {
            int source = y * width * 3;
            int destination = y * (width * 3 + 1);
            filtered[destination] = 0;
            Buffer.BlockCopy(rgb, source, filtered, destination + 1, width * 3);
        }

        byte[] compressed = ZlibCompress(filtered);
        using MemoryStream stream = new();
        stream.Write([137, 80, 78, 71, 13, 10, 26, 10]);
        byte[] header = new byte[13];
        WriteBigEndian(header, 0, width);
        WriteBigEndian(header, 4, height);
        header[8] = 8;  // bit depth
        header[9] = 2;  // color type: truecolor, no alpha
        WriteChunk(stream, "IHDR", header);
        WriteChunk(stream, "IDAT", compressed);
        WriteChunk(stream, "IEND", []);
        return stream.ToArray();
    }

    private static byte[] ZlibCompress(byte[] data)
    {
        using MemoryStream output = new();
        // zlib header, default compression.
        output.WriteByte(0x78);
        output.WriteByte(0x9C);
        using (DeflateStream deflate = new(output, CompressionLevel.Optimal, leaveOpen: true))
            deflate.Write(data, 0, data.Length);
        WriteBigEndianStream(output, Adler32(data));
        return output.ToArray();
    }

    private static uint Adler32(byte[] data)
    {
        const uint modulus = 65521;
        uint a = 1, b = 0;
        foreach (byte value in data)
        {
            a = (a + value) % modulus;
            b = (b + a) % modulus;
        }
        return (b << 16) | a;
    }

    private static void WriteChunk(Stream stream, string type, byte[] data)
    {
        byte[] typeBytes = new byte[4];
        for (int i = 0; i < 4; i++) typeBytes[i] = (byte)type[i];
        byte[] length = new byte[4];
        WriteBigEndian(length, 0, data.Length);
        stream.Write(length);
        stream.Write(typeBytes);
        stream.Write(data);

        byte[] crcInput = new byte[typeBytes.Length + data.Length];
        Buffer.BlockCopy(typeBytes, 0, crcInput, 0, typeBytes.Length);
        Buffer.BlockCopy(data, 0, crcInput, typeBytes.Length, data.Length);
        WriteBigEndianStream(stream, Crc32(crcInput));
    }

    private static readonly uint[] CrcTable = BuildCrcTable();

    private static uint[] BuildCrcTable()
    {
        uint[] table = new uint[256];
        for (uint n = 0; n < 256; n++)
        {
            uint c = n;
            for (int k = 0; k < 8; k++)
                c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            table[n] = c;
        }
        return table;
    }

    private static uint Crc32(byte[] data)
    {
        uint crc = 0xFFFFFFFF;
        foreach (byte value in data)
            crc = CrcTable[(crc ^ value) & 0xFF] ^ (crc >> 8);
        return crc ^ 0xFFFFFFFF;
    }

    private static void WriteBigEndian(byte[] target, int offset, int value)
    {
        target[offset] = (byte)(value >> 24);
        target[offset + 1] = (byte)(value >> 16);
        target[offset + 2] = (byte)(value >> 8);
        target[offset + 3] = (byte)value;
    }

    private static void WriteBigEndianStream(Stream stream, uint value)
    {
        stream.WriteByte((byte)(value >> 24));
        stream.WriteByte((byte)(value >> 16));
        stream.WriteByte((byte)(value >> 8));
        stream.WriteByte((byte)value);
    }
}

/// <summary>
/// One glyph's coverage raster, 1 or 2 cells wide.
/// </summary>
internal readonly ref struct TerminalGlyph
{
    public TerminalGlyph(ReadOnlySpan<byte> alpha, int cells)
    {
        Alpha = alpha;
        Cells = cells;
    }

    public ReadOnlySpan<byte> Alpha { get; }
    public int Cells { get; }
    public bool IsEmpty => Alpha.IsEmpty;

    public static TerminalGlyph None => new(ReadOnlySpan<byte>.Empty, cells: 1);
}

/// <summary>
/// Thin P/Invoke over libturbojpeg for JPEG encoding on Linux. Available only when the
/// library was found and loaded.
/// </summary>
internal static class TurboJpeg
{
    internal static readonly bool Available;

    static TurboJpeg()
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) return;
        try
        {
            string? path = Utilities.FindLibraryPathLinux("libturbojpeg.so");
            if (!string.IsNullOrWhiteSpace(path)) { Utilities.LoadLibraryViaReflection(path); Available = true; }
        }
        catch { Available = false; }
    }

    [DllImport("libturbojpeg.so.0", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint tjInitCompress();

    [DllImport("libturbojpeg.so.0", CallingConvention = CallingConvention.Cdecl)]
    private static extern int tjCompress2(
        nint handle, nint srcBuf, int width, int pitch, int height, int pixelFormat,
        out nint jpegBuf, ref ulong jpegSize, int jpegSubsamp, int jpegQual, int flags);

    [DllImport("libturbojpeg.so.0", CallingConvention = CallingConvention.Cdecl)]
    private static extern void tjFree(nint buffer);
    [DllImport("libturbojpeg.so.0", CallingConvention = CallingConvention.Cdecl)]
    private static extern int tjDestroy(nint handle);

    private enum TJPixelFormat { TJPF_BGRA = 8 }
    [Flags] private enum TJFlags { TJFLAG_FASTDCT = 2048 }
    private enum TJSubsampling { TJSAMP_444 = 0 }

    public static unsafe byte[] EncodeBgraToJpeg(byte[] bgraPixels, int width, int height, int quality)
    {
        if (!Available) throw new DllNotFoundException("libturbojpeg not available");
        if (bgraPixels == null || width <= 0 || height <= 0 || bgraPixels.Length < width * height * 4)
            return [];

        nint handle = tjInitCompress();
        if (handle == IntPtr.Zero)
            throw new InvalidOperationException("tjInitCompress failed");

        try
        {
            nint jpegBuf = IntPtr.Zero;
            ulong jpegSize = 0;
            fixed (byte* src = bgraPixels)
            {
                int rc = tjCompress2(handle, (nint)src, width, width * 4, height,
                    (int)TJPixelFormat.TJPF_BGRA, out jpegBuf, ref jpegSize,
                    (int)TJSubsampling.TJSAMP_444, quality <= 0 ? 80 : quality,
                    (int)TJFlags.TJFLAG_FASTDCT);
                if (rc != 0) throw new InvalidOperationException("tjCompress2 failed");
            }
            try
            {
                byte[] output = new byte[(int)jpegSize];
                Marshal.Copy(jpegBuf, output, 0, (int)jpegSize);
                return output;
            }
            finally
            {
                if (jpegBuf != IntPtr.Zero) tjFree(jpegBuf);
            }
        }
        finally
        {
            tjDestroy(handle);
        }
    }
}
