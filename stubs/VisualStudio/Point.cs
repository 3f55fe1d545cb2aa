// Stand-in of Visual Studio, not Visual Studio: a live text point of a file's text, exposed as
// EnvDTE.EditPoint (and as TextPoint and VirtualPoint), with the members that the library calls.
using System;

namespace VisualStudioStandIn
{
    public class Point : AutomationObject
    {
        internal Point(TextBuffer buffer, int offset)
        {
            Buffer = buffer;
            Offset = offset;
        }

        protected override Type InterfaceType
        {
            get { return typeof(IPoint); }
        }

        internal TextBuffer Buffer { get; private set; }

        internal int Offset { get; set; }

        public int Line
        {
            get { return Buffer.LineOf(Offset); }
        }

        /// <summary>The one-based column.</summary>
        public int LineCharOffset
        {
            get { return Offset - Buffer.LineStart(Line) + 1; }
        }

        public bool AtEndOfDocument
        {
            get { return Offset >= Buffer.Text.Length; }
        }

        public Point CreateEditPoint()
        {
            return Buffer.CreatePoint(Offset);
        }

        public void MoveToPoint(Point point)
        {
            Offset = point.Offset;
        }

        /// <summary>Moves to a one-based line and column, kept inside the document and the line.</summary>
        public void MoveToLineAndOffset(int line, int offset)
        {
            if (line < 1 || offset < 1)
                throw Failure("The line and offset must be one or more");
            int lineStart = Buffer.LineStart(line);
            Offset = Math.Min(lineStart + offset - 1, Buffer.LineEnd(Buffer.LineOf(lineStart)));
        }

        public void CharRight(int count)
        {
            for (int i = 0; i < count; i++)
                Offset = Buffer.Step(Offset, 1);
        }

        public void CharLeft(int count)
        {
            for (int i = 0; i < count; i++)
                Offset = Buffer.Step(Offset, -1);
        }

        public void StartOfLine()
        {
            Offset = Buffer.LineStart(Line);
        }

        public void EndOfLine()
        {
            Offset = Buffer.LineEnd(Line);
        }

        public void StartOfDocument()
        {
            Offset = 0;
        }

        public void EndOfDocument()
        {
            Offset = Buffer.Text.Length;
        }

        /// <summary>Moves down the lines, keeping the column where the line is long enough; the last line stays.</summary>
        public void LineDown(int count)
        {
            MoveLines(count);
        }

        public void LineUp(int count)
        {
            MoveLines(-count);
        }

        /// <summary>Inserts the text here; this point moves to its end.</summary>
        public void Insert(string text)
        {
            Buffer.Insert(Offset, text, this);
        }

        /// <summary>Deletes up to a point, or a count of characters (negative: to the left).</summary>
        public void Delete(object pointOrCount)
        {
            int end = EndOf(pointOrCount);
            Buffer.Delete(Math.Min(Offset, end), Math.Max(Offset, end));
        }

        /// <summary>The text up to a point, or of a count of characters (negative: to the left).</summary>
        public string GetText(object pointOrCount)
        {
            int end = EndOf(pointOrCount);
            return Buffer.Text.Substring(Math.Min(Offset, end), Math.Abs(end - Offset));
        }

        /// <summary>The text of the lines from start up to, not with, exclusiveEnd.</summary>
        public string GetLines(int start, int exclusiveEnd)
        {
            int from = Buffer.LineStart(start);
            int to = exclusiveEnd > Buffer.LineCount ? Buffer.Text.Length : Buffer.LineStart(exclusiveEnd);
            return Buffer.Text.Substring(from, Math.Max(0, to - from));
        }

        public void SmartFormat(Point point)
        {
            Buffer.SmartFormat(Offset, point.Offset);
        }

        /// <summary>
        /// Finds the pattern from here on; on a match this point moves to its start and endPoint is
        /// a new edit point at its end. The case counts only with vsFindOptionsMatchCase.
        /// </summary>
        public bool FindPattern(string pattern, int flags, ref object endPoint, ref object tags)
        {
            StringComparison comparison = (flags & (int)EnvDTE.vsFindOptions.vsFindOptionsMatchCase) != 0 ?
                StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            int found = Buffer.Text.IndexOf(pattern, Offset, comparison);
            if (found < 0)
                return false;
            Offset = found;
            endPoint = Buffer.CreatePoint(found + pattern.Length);
            return true;
        }

        private int EndOf(object pointOrCount)
        {
            Point point = pointOrCount as Point;
            if (point != null)
                return point.Offset;
            int end = Offset;
            int count = Convert.ToInt32(pointOrCount);
            for (int i = 0; i < Math.Abs(count); i++)
                end = Buffer.Step(end, Math.Sign(count));
            return end;
        }

        private void MoveLines(int count)
        {
            int column = LineCharOffset;
            int line = Math.Max(1, Math.Min(Line + count, Buffer.LineCount));
            Offset = Math.Min(Buffer.LineStart(line) + column - 1, Buffer.LineEnd(line));
        }
    }
}
