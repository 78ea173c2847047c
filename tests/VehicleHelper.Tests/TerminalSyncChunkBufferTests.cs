/*
 * Checks that TerminalSyncChunkBuffer passes plain text straight on but holds everything from an
 * opening synchronized-update marker until its closing marker, then returns that frame whole.
 */
namespace VehicleHelper.Tests;

public class TerminalSyncChunkBufferTests
{
    [Fact]
    public void FrameIsHeldUntilItsEndThenSentWhole()
    {
        TerminalSyncChunkBuffer buffer = new();

        Assert.Equal(["plain"], buffer.Push("plain"));
        Assert.Equal(["before"], buffer.Push("before\x1b[?2026hAAA"));
        Assert.Empty(buffer.Push("BBB"));
        Assert.Equal(["\x1b[?2026hAAABBB\x1b[?2026l", "after"], buffer.Push("\x1b[?2026lafter"));
    }

    [Fact]
    public void MarkersSplitAcrossPushesAreFound()
    {
        TerminalSyncChunkBuffer buffer = new();

        Assert.Equal(["text"], buffer.Push("text\x1b[?20"));
        Assert.Empty(buffer.Push("26hframe\x1b[?2"));
        Assert.Equal(["\x1b[?2026hframe\x1b[?2026l"], buffer.Push("026l\x1b["));
        // A trailing partial escape is held back until the next push completes it.
        Assert.Equal(["\x1b[1m"], buffer.Push("1m"));
    }
}
