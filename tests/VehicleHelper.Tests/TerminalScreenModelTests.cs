/*
 * Feeds raw terminal output to TerminalScreenModel and checks the text, cursor and size it reports
 * through wrapping, scrolling, escape sequences, synchronized frames and resizing.
 */
namespace VehicleHelper.Tests;

public class TerminalScreenModelTests
{
    [Fact]
    public void VisibleTextDropsBlankEdgesWrapsAndScrolls()
    {
        TerminalScreenModel screen = new(20, 5);
        Assert.Equal("", screen.GetVisibleText());

        screen.Apply("\r\nA\r\nB\r\nC");
        Assert.Equal("A\nB\nC", screen.GetVisibleText());
        // The argument keeps only that many rows from the bottom.
        Assert.Equal("B\nC", screen.GetVisibleText(2));

        screen.Apply("\x1b[2J" + new string('x', 20) + "y");
        // Twenty x's fill the 20-column row, so y wraps to the next row.
        Assert.Equal(new string('x', 20) + "\ny", screen.GetVisibleText());

        screen.Apply("\n1\n2\n3\n4");
        // The x row scrolls off because y and four new lines fill all five rows.
        Assert.Equal("y\n1\n2\n3\n4", screen.GetVisibleText());
    }

    [Fact]
    public void EscapeSequencesMoveAndEraseWithoutShowing()
    {
        TerminalScreenModel screen = new(20, 5);

        screen.Apply("\x1b]0;window title\x07\x1b[31mhello\x1b[0m world\x1b[1;6H\x1b[K");
        Assert.Equal("hello", screen.GetVisibleText());

        screen.Apply("\x1b[3;3Hab\x1b[2Dc\x1b[A\x1b[Cd\tT\bU");
        // Trace: ab lands at row 3, column 3. Two steps left puts c over a. Up one and right one
        // puts d at column 5 of row 2. The tab moves to column 9, and the backspace lets U replace
        // T.
        Assert.Equal("hello\n    d   U\n  cb", screen.GetVisibleText());

        screen.Apply("\x1b[1J");
        // Erasing from the top to the cursor clears rows 1 and 2, and leading blank rows are
        // dropped.
        Assert.Equal("  cb", screen.GetVisibleText());

        screen.Apply("\u001bc");
        Assert.Equal("", screen.GetVisibleText());
    }

    [Fact]
    public void SynchronizedFrameShowsOnlyOnceItEnds()
    {
        TerminalScreenModel screen = new(20, 5);
        screen.Apply("old");

        screen.Apply("\x1b[?2026h\x1b[2Jnew");
        Assert.Equal("old", screen.GetVisibleText());

        screen.Apply("\x1b[?2026l");
        Assert.Equal("new", screen.GetVisibleText());
    }

    [Fact]
    public void SnapshotMarksTheCursorWhenItIsAmongTheKeptRows()
    {
        TerminalScreenModel screen = new(20, 5);
        screen.Apply("ab\r\ncd");

        TerminalVisibleSnapshot snapshot = screen.GetVisibleSnapshot();
        // With the cursor on row 2 of 5 after two characters, it sits 4 rows from the tail at
        // column 3.
        Assert.Equal("ab\ncd👉\n\n\n", snapshot.Text);
        Assert.Equal(4, snapshot.CursorRowFromTail);
        Assert.Equal(3, snapshot.CursorCol);
        Assert.Equal(snapshot.Text, screen.GetVisibleTextWithCursor());

        TerminalVisibleSnapshot tail = screen.GetVisibleSnapshot(2);
        Assert.Equal("\n", tail.Text);
        Assert.Equal(0, tail.CursorRowFromTail);
        Assert.Equal("", tail.CursorMarker);
    }

    [Fact]
    public void ResizeKeepsTheTopLeftAndResizesAnOpenFrame()
    {
        TerminalScreenModel screen = new(30, 5);
        screen.Apply("abcdefghijklmnopqrstuvwxy");

        screen.Resize(10, 2);
        // Sizes below 20 by 5 are raised to 20 by 5, and the row is cut at 20 columns rather than
        // rewrapped.
        Assert.Equal((20, 5), (screen.Cols, screen.Rows));
        Assert.Equal("abcdefghijklmnopqrst", screen.GetVisibleText());
        TerminalVisibleSnapshot cursor = screen.GetVisibleSnapshot();
        Assert.Equal((5, 20), (cursor.CursorRowFromTail, cursor.CursorCol));

        screen.Apply("\x1b[?2026h");
        screen.Resize(40, 6);
        screen.Apply("\x1b[6;40Hq\x1b[?2026l");
        // The open frame was resized as well, so row 6, column 40 exists when the frame closes.
        Assert.EndsWith(new string(' ', 19) + "q", screen.GetVisibleText());
    }
}
