/*
 * Defines the request and result shapes for mouse, keyboard, clipboard, terminal, file and
 * crash-report operations, plus a small terminal screen emulator. TerminalScreenModel keeps a
 * fixed grid of characters and a cursor. Apply feeds text one character at a time through a state
 * machine (normal, escape, CSI, OSC) that writes cells, moves the cursor, erases and scrolls.
 * While private mode 2026 (synchronized output) is on, all writes go to a copy of the grid, and
 * that copy replaces the live grid when the mode ends. The snapshot methods read the live grid, so
 * they keep showing the screen as it was before the update until the update finishes. They turn
 * the grid into trimmed text, with an optional cursor marker.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.Json;

namespace VehicleHelper
{
    /// <summary>
    /// Completed defaults to true, so a result reports an unfinished operation only when the code
    /// building it sets Completed to false.
    /// </summary>
    public class AIOperationResult
    {
        public bool Success { get; set; }
        public bool Completed { get; set; } = true;
        public string Message { get; set; } = string.Empty;
        public string Output { get; set; } = string.Empty;
        public string CommandId { get; set; } = string.Empty;
        public int? ExitCode { get; set; }
        public int NextCursor { get; set; }
        public bool Busy { get; set; }
        public string ActiveCommandId { get; set; }
        public string ActiveCommandStartedUtc { get; set; }
    }

    public class AICallRecord
    {
        public DateTime Timestamp { get; set; }
        public string Action { get; set; }
        public string Parameters { get; set; }
        public string Response { get; set; }
    }

    internal sealed class AITerminalViewerSnapshot
    {
        public string DisplayText { get; set; } = string.Empty;
        public bool IsRunning { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// CursorRowFromTail counts rows up from the bottom, so the last row is 1. CursorCol is
    /// one-based. Both are 0, with an empty marker, when the cursor is outside the rows returned.
    /// </summary>
    internal sealed class TerminalVisibleSnapshot
    {
        public string Text { get; set; } = string.Empty;
        public int CursorRowFromTail { get; set; }
        public int CursorCol { get; set; }
        public string CursorMarker { get; set; } = string.Empty;
    }

    internal sealed class TerminalScreenModel
    {
        private enum ParserState
        {
            Normal,
            Escape,
            Csi,
            Osc
        }

        private int _cols;
        private int _rows;
        /// <summary>
        /// Indexed as [row, col]. A '\0' cell is empty and renders as a space.
        /// </summary>
        private char[,] _cells;
        private int _row;
        private int _col;
        /// <summary>
        /// Shadow grid and cursor used while synchronized output is active. Every write goes here
        /// instead of to _cells, and it is swapped in when the mode ends.
        /// </summary>
        private char[,] _syncCells;
        private int _syncRow;
        private int _syncCol;
        private bool _syncOutputActive;
        private ParserState _state = ParserState.Normal;
        /// <summary>
        /// Collects the CSI parameter characters between "ESC [" and the final byte. It is cleared
        /// on every state change.
        /// </summary>
        private readonly StringBuilder _escapeBuffer = new StringBuilder();
        /// <summary>
        /// True when the previous OSC character was ESC, so a following '\\' completes the "ESC \\"
        /// terminator.
        /// </summary>
        private bool _oscSawEscape;

        /// <summary>
        /// Sizes are raised to at least 20 columns and 5 rows. For example, (10, 3) gives a 20x5
        /// grid.
        /// </summary>
        public TerminalScreenModel(int cols, int rows)
        {
            _cols = Math.Max(20, cols);
            _rows = Math.Max(5, rows);
            _cells = new char[_rows, _cols];
            ClearAll();
        }

        /// <summary>
        /// Applies the same minimums as the constructor. It returns early when the size is
        /// unchanged, so an equal-size call keeps the grid as is. The shadow grid is resized too
        /// while it is active, so swapping it in later cannot bring back the old dimensions.
        /// </summary>
        public void Resize(int cols, int rows)
        {
            cols = Math.Max(20, cols);
            rows = Math.Max(5, rows);
            if (cols == _cols && rows == _rows)
            {
                return;
            }

            _cols = cols;
            _rows = rows;
            ResizeState(ref _cells, ref _row, ref _col, cols, rows);
            if (_syncOutputActive && _syncCells != null)
            {
                ResizeState(ref _syncCells, ref _syncRow, ref _syncCol, cols, rows);
            }
        }

        /// <summary>
        /// Parser state persists between calls, so a sequence split across chunks still parses.
        /// Apply("\x1b[") followed by Apply("2J") clears the screen.
        /// </summary>
        public void Apply(string text)
        {
            foreach (char ch in text)
            {
                switch (_state)
                {
                    case ParserState.Normal:
                        HandleNormal(ch);
                        break;
                    case ParserState.Escape:
                        HandleEscape(ch);
                        break;
                    case ParserState.Csi:
                        HandleCsi(ch);
                        break;
                    case ParserState.Osc:
                        HandleOsc(ch);
                        break;
                }
            }
        }

        public int Rows => _rows;

        public int Cols => _cols;

        /// <summary>
        /// Turns empty cells into spaces, trims trailing spaces on each row, and drops blank rows
        /// at the top and bottom. It then keeps only the last lineLimit rows. With rows "", "a",
        /// "", "b", "" and lineLimit 1 the result is "b". An all-blank grid gives an empty string.
        /// </summary>
        public string GetVisibleText(int lineLimit = 0)
        {
            List<string> lines = new List<string>(_rows);
            for (int row = 0; row < _rows; row++)
            {
                char[] line = new char[_cols];
                for (int col = 0; col < _cols; col++)
                {
                    line[col] = _cells[row, col] == '\0' ? ' ' : _cells[row, col];
                }

                lines.Add(new string(line).TrimEnd());
            }

            int firstContentLine = lines.FindIndex(line => !string.IsNullOrEmpty(line));
            if (firstContentLine < 0)
            {
                return string.Empty;
            }

            int lastContentLine = lines.FindLastIndex(line => !string.IsNullOrEmpty(line));
            List<string> trimmedLines = lines.GetRange(firstContentLine, lastContentLine - firstContentLine + 1);
            if (lineLimit > 0 && trimmedLines.Count > lineLimit)
            {
                trimmedLines = trimmedLines.GetRange(trimmedLines.Count - lineLimit, lineLimit);
            }

            return string.Join("\n", trimmedLines);
        }

        /// <summary>
        /// Unlike GetVisibleText, this keeps blank rows and always takes the bottom rows of the
        /// grid. With 24 rows and lineLimit 10, startRow is 14. A cursor at row 20, column 4 yields
        /// CursorRowFromTail 4 and CursorCol 5. The marker is inserted before the cursor cell,
        /// which shifts the text after it on that line.
        /// </summary>
        public TerminalVisibleSnapshot GetVisibleSnapshot(int lineLimit = 0)
        {
            int visibleLineCount = lineLimit > 0 ? Math.Min(lineLimit, _rows) : _rows;
            int startRow = Math.Max(0, _rows - visibleLineCount);
            List<string> lines = new List<string>(visibleLineCount);
            bool cursorVisible = _row >= startRow && _row < _rows;
            for (int row = startRow; row < _rows; row++)
            {
                // The extra capacity leaves room for the marker, which is a surrogate pair of two
                // UTF-16 chars.
                StringBuilder line = new StringBuilder(_cols + 16);
                for (int col = 0; col < _cols; col++)
                {
                    if (cursorVisible && row == _row && col == _col)
                    {
                        line.Append("👉");
                    }

                    char value = _cells[row, col] == '\0' ? ' ' : _cells[row, col];
                    line.Append(value);
                }

                lines.Add(line.ToString().TrimEnd());
            }

            return new TerminalVisibleSnapshot
            {
                Text = string.Join("\n", lines),
                CursorRowFromTail = cursorVisible ? (_rows - _row) : 0,
                CursorCol = cursorVisible ? (_col + 1) : 0,
                CursorMarker = cursorVisible ? "👉" : string.Empty
            };
        }

        public string GetVisibleTextWithCursor(int lineLimit = 0)
        {
            return GetVisibleSnapshot(lineLimit).Text;
        }

        /// <summary>
        /// Control characters below 32 that are not listed here are ignored. Wrapping happens right
        /// away: writing the last column moves to the start of the next row (scrolling at the
        /// bottom). On 20 columns, the 20th character leaves the cursor at column 0 of the next
        /// row.
        /// </summary>
        private void HandleNormal(char ch)
        {
            switch (ch)
            {
                case '\x1b':
                    _state = ParserState.Escape;
                    _escapeBuffer.Clear();
                    break;
                case '\r':
                    WorkingCol = 0;
                    break;
                case '\n':
                    AdvanceLine();
                    break;
                case '\b':
                    if (WorkingCol > 0)
                    {
                        WorkingCol--;
                    }
                    break;
                case '\t':
                    // Moves to the next multiple of 8, limited to the last column: column 5 goes
                    // to 8 and column 8 goes to 16.
                    int nextTabStop = ((WorkingCol / 8) + 1) * 8;
                    WorkingCol = Math.Min(_cols - 1, nextTabStop);
                    break;
                default:
                    if (ch >= 32)
                    {
                        SetWorkingCell(WorkingRow, WorkingCol, ch);
                        if (WorkingCol >= _cols - 1)
                        {
                            AdvanceLine();
                        }
                        else
                        {
                            WorkingCol++;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Only '[' and ']' start multi-character sequences, and "ESC c" resets the screen. Any
        /// other character after ESC is dropped and the parser returns to normal, so other
        /// two-character escapes are swallowed without output.
        /// </summary>
        private void HandleEscape(char ch)
        {
            if (ch == '[')
            {
                _state = ParserState.Csi;
                _escapeBuffer.Clear();
                return;
            }

            if (ch == ']')
            {
                _state = ParserState.Osc;
                _escapeBuffer.Clear();
                _oscSawEscape = false;
                return;
            }

            if (ch == 'c')
            {
                ClearAll();
            }

            _state = ParserState.Normal;
        }

        /// <summary>
        /// Digits, ';', '?' and space are buffered as parameters. Any other character is taken as
        /// the final byte and ends the sequence, so unsupported sequences are consumed without
        /// effect.
        /// </summary>
        private void HandleCsi(char ch)
        {
            if (char.IsDigit(ch) || ch == ';' || ch == '?' || ch == ' ')
            {
                _escapeBuffer.Append(ch);
                return;
            }

            string args = _escapeBuffer.ToString();
            _escapeBuffer.Clear();
            _state = ParserState.Normal;

            switch (ch)
            {
                case 'A':
                    // A missing count means 1, so "ESC[A" moves up one row and "ESC[5A" moves up
                    // five, stopping at row 0. An explicit "0" moves nothing.
                    WorkingRow = Math.Max(0, WorkingRow - GetArg(args, 1));
                    break;
                case 'B':
                    WorkingRow = Math.Min(_rows - 1, WorkingRow + GetArg(args, 1));
                    break;
                case 'C':
                    WorkingCol = Math.Min(_cols - 1, WorkingCol + GetArg(args, 1));
                    break;
                case 'D':
                    WorkingCol = Math.Max(0, WorkingCol - GetArg(args, 1));
                    break;
                case 'H':
                case 'f':
                    SetCursor(args);
                    break;
                case 'J':
                    HandleEraseDisplay(args);
                    break;
                case 'K':
                    HandleEraseLine(args);
                    break;
                case 'h':
                    HandlePrivateMode(args, true);
                    break;
                case 'l':
                    HandlePrivateMode(args, false);
                    break;
            }
        }

        /// <summary>
        /// OSC content is discarded. The sequence ends on BEL or on "ESC \\". ESC followed by any
        /// other character does not end it, and that character is then checked again as ordinary
        /// OSC content.
        /// </summary>
        private void HandleOsc(char ch)
        {
            if (_oscSawEscape)
            {
                _oscSawEscape = false;
                if (ch == '\\')
                {
                    _state = ParserState.Normal;
                    _escapeBuffer.Clear();
                    return;
                }
            }

            if (ch == '\a')
            {
                _state = ParserState.Normal;
                _escapeBuffer.Clear();
                return;
            }

            _oscSawEscape = ch == '\x1b';
        }

        /// <summary>
        /// Converts one-based row;col to zero-based and clamps it to the grid. "5;10" puts the
        /// cursor at row 4, column 9. An empty argument splits to one empty part, so "ESC[H" falls
        /// back to 1;1 and goes home.
        /// </summary>
        private void SetCursor(string args)
        {
            string[] parts = args.Split(';');
            int row = parts.Length > 0 ? GetArg(parts[0], 1) : 1;
            int col = parts.Length > 1 ? GetArg(parts[1], 1) : 1;
            WorkingRow = Math.Clamp(row - 1, 0, _rows - 1);
            WorkingCol = Math.Clamp(col - 1, 0, _cols - 1);
        }

        /// <summary>
        /// Mode defaults to 0. Modes 2 and 3 clear everything and home the cursor. Mode 0 erases
        /// from the cursor to the end of the screen. Mode 1 erases from the start of the screen
        /// through the cursor cell. Other modes do nothing, and the cursor does not move.
        /// </summary>
        private void HandleEraseDisplay(string args)
        {
            int mode = GetArg(args, 0);
            if (mode == 2 || mode == 3)
            {
                ClearAll();
                return;
            }

            if (mode == 0)
            {
                for (int col = WorkingCol; col < _cols; col++)
                {
                    SetWorkingCell(WorkingRow, col, '\0');
                }
                for (int row = WorkingRow + 1; row < _rows; row++)
                {
                    ClearRow(row);
                }
                return;
            }

            if (mode == 1)
            {
                for (int row = 0; row < WorkingRow; row++)
                {
                    ClearRow(row);
                }
                for (int col = 0; col <= WorkingCol; col++)
                {
                    SetWorkingCell(WorkingRow, col, '\0');
                }
            }
        }

        /// <summary>
        /// Mode 2 clears the whole row and mode 1 clears from column 0 through the cursor. Every
        /// other value, including the default 0, clears from the cursor to the end of the row. The
        /// cursor stays where it is.
        /// </summary>
        private void HandleEraseLine(string args)
        {
            int mode = GetArg(args, 0);
            if (mode == 2)
            {
                ClearRow(WorkingRow);
                return;
            }

            if (mode == 1)
            {
                for (int col = 0; col <= WorkingCol; col++)
                {
                    SetWorkingCell(WorkingRow, col, '\0');
                }
                return;
            }

            for (int col = WorkingCol; col < _cols; col++)
            {
                SetWorkingCell(WorkingRow, col, '\0');
            }
        }

        /// <summary>
        /// Acts as carriage return plus line feed. On the bottom row it scrolls instead of moving
        /// down.
        /// </summary>
        private void AdvanceLine()
        {
            WorkingCol = 0;
            if (WorkingRow >= _rows - 1)
            {
                ScrollUp();
                return;
            }

            WorkingRow++;
        }

        /// <summary>
        /// Shifts the working grid up one row. The top row is discarded, since no scrollback is
        /// kept, and the bottom row is blanked.
        /// </summary>
        private void ScrollUp()
        {
            char[,] cells = WorkingCells;
            for (int row = 1; row < _rows; row++)
            {
                for (int col = 0; col < _cols; col++)
                {
                    cells[row - 1, col] = cells[row, col];
                }
            }

            ClearRow(_rows - 1);
        }

        /// <summary>
        /// Clears whichever grid is being written and homes that grid's cursor. During construction
        /// synchronized output is off, so this clears _cells.
        /// </summary>
        private void ClearAll()
        {
            for (int row = 0; row < _rows; row++)
            {
                ClearRow(row);
            }

            WorkingRow = 0;
            WorkingCol = 0;
        }

        private void ClearRow(int row)
        {
            for (int col = 0; col < _cols; col++)
            {
                SetWorkingCell(row, col, '\0');
            }
        }

        /// <summary>
        /// Only "?2026" is acted on. Other private modes such as "?25" are ignored, and a combined
        /// "?2026;1" fails to parse and is ignored as well.
        /// </summary>
        private void HandlePrivateMode(string args, bool enabled)
        {
            string normalized = args.Trim();
            if (!normalized.StartsWith("?", StringComparison.Ordinal))
            {
                return;
            }

            normalized = normalized.Substring(1);
            if (!int.TryParse(normalized, out int mode))
            {
                return;
            }

            if (mode != 2026)
            {
                return;
            }

            if (enabled)
            {
                BeginSynchronizedOutput();
            }
            else
            {
                EndSynchronizedOutput();
            }
        }

        /// <summary>
        /// A repeated begin is ignored, so the first copy and its later writes are kept. The copy
        /// starts from the live grid, so drawing continues from the current screen.
        /// </summary>
        private void BeginSynchronizedOutput()
        {
            if (_syncOutputActive)
            {
                return;
            }

            _syncCells = (char[,])_cells.Clone();
            _syncRow = _row;
            _syncCol = _col;
            _syncOutputActive = true;
        }

        /// <summary>
        /// Replaces the live grid and cursor with the shadow ones and then drops the shadow. An end
        /// with no matching begin does nothing.
        /// </summary>
        private void EndSynchronizedOutput()
        {
            if (!_syncOutputActive || _syncCells == null)
            {
                return;
            }

            _cells = _syncCells;
            _row = _syncRow;
            _col = _syncCol;
            _syncCells = null;
            _syncOutputActive = false;
        }

        /// <summary>
        /// Every mutation goes through WorkingCells, WorkingRow and WorkingCol. While synchronized
        /// output is active, this leaves _cells, _row and _col unchanged for the snapshot methods.
        /// </summary>
        private char[,] WorkingCells => _syncOutputActive && _syncCells != null ? _syncCells : _cells;

        private int WorkingRow
        {
            get => _syncOutputActive ? _syncRow : _row;
            set
            {
                if (_syncOutputActive)
                {
                    _syncRow = value;
                    return;
                }

                _row = value;
            }
        }

        private int WorkingCol
        {
            get => _syncOutputActive ? _syncCol : _col;
            set
            {
                if (_syncOutputActive)
                {
                    _syncCol = value;
                    return;
                }

                _col = value;
            }
        }

        private void SetWorkingCell(int row, int col, char value)
        {
            WorkingCells[row, col] = value;
        }

        /// <summary>
        /// Copies the overlapping top-left region into a new grid, so rows and columns beyond the
        /// new size are lost. The cursor is clamped into range. Going from 80x24 to 40x10 moves a
        /// cursor at (20, 60) to (9, 39).
        /// </summary>
        private static void ResizeState(ref char[,] cells, ref int row, ref int col, int cols, int rows)
        {
            char[,] resized = new char[rows, cols];
            int sizedRows = cells.GetLength(0);
            int sizedCols = cells.GetLength(1);
            for (int currentRow = 0; currentRow < Math.Min(rows, sizedRows); currentRow++)
            {
                for (int currentCol = 0; currentCol < Math.Min(cols, sizedCols); currentCol++)
                {
                    resized[currentRow, currentCol] = cells[currentRow, currentCol];
                }
            }

            cells = resized;
            row = Math.Clamp(row, 0, rows - 1);
            col = Math.Clamp(col, 0, cols - 1);
        }

        /// <summary>
        /// Strips one leading '?' and parses the rest as an integer. Empty, blank or unparsable
        /// text returns the fallback, so a value like "3;4" yields the fallback.
        /// </summary>
        private static int GetArg(string args, int fallback)
        {
            if (string.IsNullOrWhiteSpace(args))
            {
                return fallback;
            }

            string normalized = args.Trim();
            if (normalized.StartsWith("?", StringComparison.Ordinal))
            {
                normalized = normalized.Substring(1);
            }

            return int.TryParse(normalized, out int value) ? value : fallback;
        }
    }

    /// <summary>
    /// The nullable fields let a value be left out instead of reported as zero or false. The cursor
    /// fields carry the same meanings as in TerminalVisibleSnapshot.
    /// </summary>
    public class AITerminalOutput
    {
        public bool IsRunning { get; set; }
        public string CommandId { get; set; }
        public bool? Completed { get; set; }
        public int? ExitCode { get; set; }
        public string Error { get; set; }
        public int NextCursor { get; set; }
        public string Output { get; set; } = string.Empty;
        public string RenderedOutput { get; set; } = string.Empty;
        public string RawOutput { get; set; } = string.Empty;
        public int ScreenRows { get; set; }
        public int ScreenCols { get; set; }
        public int? CursorRowFromTail { get; set; }
        public int? CursorCol { get; set; }
        public string CursorMarker { get; set; }
        public bool Busy { get; set; }
        public string ActiveCommandId { get; set; }
        public string ActiveCommandStartedUtc { get; set; }
    }

    public class TerminalCommandSnapshot
    {
        public string CommandId { get; set; }
        public bool Completed { get; set; }
        public int? ExitCode { get; set; }
        public DateTime StartedAtUtc { get; set; }
        public DateTime EndedAtUtc { get; set; }
        public int NextCursor { get; set; }
        public string Output { get; set; } = string.Empty;
    }

    public class AIStatusResponse
    {
        public bool Enabled { get; set; }
        public bool TerminalRunning { get; set; }
    }

    public class AIMouseMoveRequest
    {
        public int X { get; set; }
        public int Y { get; set; }
    }

    public class AIMouseClickRequest
    {
        public int X { get; set; }
        public int Y { get; set; }
        /// <summary>
        /// Defaults to "left" when the request does not supply a button.
        /// </summary>
        public string Button { get; set; } = "left";
    }

    public class AIMouseDragRequest
    {
        public int X1 { get; set; }
        public int Y1 { get; set; }
        public int X2 { get; set; }
        public int Y2 { get; set; }
    }

    public class AIMouseScrollRequest
    {
        public int Delta { get; set; }
    }

    public class AIKeyboardTypeRequest
    {
        public string Text { get; set; }
    }

    public class AIKeyboardKeyRequest
    {
        public string Key { get; set; }
    }

    public class AIKeyboardComboRequest
    {
        public string[] Keys { get; set; }
    }

    public class AIClipboardTextRequest
    {
        public string Text { get; set; }
    }

    public class AIClipboardTextResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string Text { get; set; }
    }

    public class AIClipboardImageRequest
    {
        public string Base64 { get; set; }
        public string MimeType { get; set; }
    }

    public class AIClipboardImageResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string Base64 { get; set; }
        public string MimeType { get; set; }
    }

    public class AIClipboardFilesRequest
    {
        public string[] Paths { get; set; }
    }

    public class AIClipboardFilesResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string[] Paths { get; set; }
    }

    public class AIClipboardInfoResult
    {
        public bool Success { get; set; }
        public bool Supported { get; set; }
        public string Platform { get; set; }
        public string ClipboardType { get; set; }
        public bool HasContent { get; set; }
        public bool HasText { get; set; }
        public bool HasImage { get; set; }
        public bool HasFiles { get; set; }
        public ulong ChangeToken { get; set; }
        public string Message { get; set; }
    }

    public class AITerminalInputRequest
    {
        public string Input { get; set; }
    }

    public class AITerminalKeyRequest
    {
        public string Key { get; set; }
    }

    public class AITerminalResizeRequest
    {
        public int Cols { get; set; }
        public int Rows { get; set; }
    }

    public class AIFilePathRequest
    {
        public string Path { get; set; }
    }

    public class AIFileWriteRequest
    {
        public string Path { get; set; }
        public string Content { get; set; }
    }

    public class AIFileRenameRequest
    {
        public string OldPath { get; set; }
        public string NewPath { get; set; }
    }

    public class AIFileUploadRequest
    {
        public string Path { get; set; }
    }

    public class AIFileReadResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string Content { get; set; }
    }

    public class AIFileListResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public FileListItem[] Items { get; set; }
    }

    public class AIStackTraceResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string ProcessName { get; set; }
        public string StackTrace { get; set; }
    }

    public class AICrashCatcherStatusResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string ProcessName { get; set; }
        public bool Attached { get; set; }
    }

    public class AICrashReportListResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string[] Reports { get; set; }
    }

    public class AIProcessNameRequest
    {
        public string ProcessName { get; set; }
    }

    public class AICrashReportRequest
    {
        public string ReportName { get; set; }
    }
}
