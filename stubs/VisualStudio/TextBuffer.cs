// Stand-in of Visual Studio, not Visual Studio: the text of a file that Visual Studio has loaded. Text
// points are live (a point moves with the inserts and deletes before it), and every edit is written back
// to the file at once, since there is no editor to show it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Formatting;
using Microsoft.CodeAnalysis.Text;

namespace VisualStudioStandIn
{
    public class TextBuffer
    {
        private static AdhocWorkspace _workspace;
        private readonly List<WeakReference<Point>> _points = new List<WeakReference<Point>>();
        private List<int> _lineStarts;

        public TextBuffer(string path)
        {
            Path = path;
            Text = File.ReadAllText(path);
            FindLineStarts();
        }

        public string Path { get; private set; }

        public string Text { get; private set; }

        /// <summary>Counts the edits, so that a code model parsed from the text knows when it is old.</summary>
        public int Version { get; private set; }

        public string Extension
        {
            get { return System.IO.Path.GetExtension(Path).ToLowerInvariant(); }
        }

        public Point CreatePoint(int offset)
        {
            Point point = new Point(this, offset);
            _points.RemoveAll(reference => !reference.TryGetTarget(out _));
            _points.Add(new WeakReference<Point>(point));
            return point;
        }

        /// <summary>Inserts the text; the points after the offset move with it, and so does the inserting point.</summary>
        public void Insert(int offset, string text, Point inserter)
        {
            Text = Text.Insert(offset, text);
            foreach (Point point in LivePoints())
            {
                if (point.Offset > offset || point == inserter)
                    point.Offset += text.Length;
            }
            Changed();
        }

        /// <summary>Deletes the text between the offsets; the points in it go to its start.</summary>
        public void Delete(int start, int end)
        {
            Text = Text.Remove(start, end - start);
            foreach (Point point in LivePoints())
            {
                if (point.Offset >= end)
                    point.Offset -= end - start;
                else if (point.Offset > start)
                    point.Offset = start;
            }
            Changed();
        }

        /// <summary>The file's line break: "\r\n" where it has one, else "\n".</summary>
        public string NewLine
        {
            get { return Text.Contains("\r\n") ? "\r\n" : "\n"; }
        }

        public int LineCount
        {
            get { return _lineStarts.Count; }
        }

        /// <summary>The one-based line of the offset.</summary>
        public int LineOf(int offset)
        {
            int index = _lineStarts.BinarySearch(offset);
            return index >= 0 ? index + 1 : ~index;
        }

        public int LineStart(int line)
        {
            return _lineStarts[Math.Max(1, Math.Min(line, LineCount)) - 1];
        }

        /// <summary>The offset of the end of the line, before its line break.</summary>
        public int LineEnd(int line)
        {
            if (line >= LineCount)
                return Text.Length;
            int end = _lineStarts[line] - 1;
            return end > 0 && Text[end - 1] == '\r' ? end - 1 : end;
        }

        /// <summary>The start of the line after the one of the offset, or the end of the text.</summary>
        public int NextLineStart(int offset)
        {
            int lineBreak = Text.IndexOf('\n', offset);
            return lineBreak < 0 ? Text.Length : lineBreak + 1;
        }

        /// <summary>The offset one character on, a line break counting as one character.</summary>
        public int Step(int offset, int direction)
        {
            if (direction > 0)
            {
                if (offset >= Text.Length)
                    return offset;
                return Text[offset] == '\r' && offset + 1 < Text.Length && Text[offset + 1] == '\n' ? offset + 2 : offset + 1;
            }
            if (offset <= 0)
                return 0;
            return Text[offset - 1] == '\n' && offset >= 2 && Text[offset - 2] == '\r' ? offset - 2 : offset - 1;
        }

        /// <summary>
        /// Formats the lines from the one of start to the one of end: C# and Visual Basic as Roslyn
        /// formats them, other text by indenting each line one tab for each brace it is inside, and one
        /// more where the line before goes on into it.
        /// </summary>
        public void SmartFormat(int start, int end)
        {
            int firstLine = LineOf(Math.Min(start, end));
            int lastLine = LineOf(Math.Max(start, end));
            if (Extension == ".cs" || Extension == ".vb")
            {
                SyntaxTree tree = Extension == ".cs" ? Microsoft.CodeAnalysis.CSharp.CSharpSyntaxTree.ParseText(Text) :
                    Microsoft.CodeAnalysis.VisualBasic.VisualBasicSyntaxTree.ParseText(Text);
                // The span starts before the line break ahead of the first line, so that its indentation is formatted too.
                int spanStart = Math.Max(0, LineStart(firstLine) - 1);
                TextSpan span = TextSpan.FromBounds(spanStart, LineEnd(lastLine));
                if (_workspace == null)
                    _workspace = new AdhocWorkspace();
                // The new lines keep the file's line breaks.
                Microsoft.CodeAnalysis.Options.OptionSet options = _workspace.Options.WithChangedOption(FormattingOptions.NewLine,
                    Extension == ".cs" ? LanguageNames.CSharp : LanguageNames.VisualBasic, NewLine);
                foreach (TextChange change in Formatter.GetFormattedTextChanges(tree.GetRoot(), span, _workspace, options).OrderByDescending(c => c.Span.Start))
                    Replace(change.Span.Start, change.Span.End, change.NewText);
                return;
            }
            for (int line = lastLine; line >= firstLine; line--)
            {
                int lineStart = LineStart(line);
                int textStart = lineStart;
                while (textStart < LineEnd(line) && (Text[textStart] == ' ' || Text[textStart] == '\t'))
                    textStart++;
                if (textStart == LineEnd(line))
                    continue;
                int depth = BraceDepth(lineStart);
                string lineText = Text.Substring(textStart, LineEnd(line) - textStart);
                if (lineText.StartsWith("}") || lineText.StartsWith("public:") || lineText.StartsWith("private:") || lineText.StartsWith("protected:"))
                    depth--;
                if (lineText.StartsWith("#"))
                    depth = 0;
                else if (!lineText.StartsWith("{") && !lineText.StartsWith("}") && IsContinued(line))
                    depth++;
                Replace(lineStart, textStart, new string('\t', Math.Max(0, depth)));
            }
        }

        /// <summary>Whether the code line before this one goes on into it, as "for (...)" or "else" do.</summary>
        private bool IsContinued(int line)
        {
            for (line--; line >= 1; line--)
            {
                string previous = Text.Substring(LineStart(line), LineEnd(line) - LineStart(line));
                int comment = previous.IndexOf("//", StringComparison.Ordinal);
                previous = (comment < 0 ? previous : previous.Substring(0, comment)).Trim();
                if (previous.Length > 0)
                    return !previous.StartsWith("#") && ";{}:".IndexOf(previous[previous.Length - 1]) < 0;
            }
            return false;
        }

        /// <summary>The number of braces open at the offset, outside comments, strings and characters.</summary>
        private int BraceDepth(int offset)
        {
            int depth = 0;
            for (int i = 0; i < offset; i++)
            {
                char c = Text[i];
                if (c == '/' && i + 1 < offset && Text[i + 1] == '/')
                    i = Text.IndexOf('\n', i) < 0 ? offset : Text.IndexOf('\n', i);
                else if (c == '/' && i + 1 < offset && Text[i + 1] == '*')
                    i = Text.IndexOf("*/", i + 2, StringComparison.Ordinal) < 0 ? offset : Text.IndexOf("*/", i + 2, StringComparison.Ordinal) + 1;
                else if (c == '"' || c == '\'')
                {
                    for (i++; i < offset && Text[i] != c && Text[i] != '\n'; i++)
                    {
                        if (Text[i] == '\\')
                            i++;
                    }
                }
                else if (c == '{')
                    depth++;
                else if (c == '}')
                    depth--;
            }
            return depth;
        }

        /// <summary>Replaces the text between the offsets; the points at its end move to the end of the new text.</summary>
        internal void Replace(int start, int end, string text)
        {
            if (Text.Substring(start, end - start) == text)
                return;
            Text = Text.Remove(start, end - start).Insert(start, text);
            foreach (Point point in LivePoints())
            {
                if (point.Offset >= end)
                    point.Offset += text.Length - (end - start);
                else if (point.Offset > start)
                    point.Offset = start;
            }
            Changed();
        }

        private IEnumerable<Point> LivePoints()
        {
            foreach (WeakReference<Point> reference in _points.ToList())
            {
                if (reference.TryGetTarget(out Point point))
                    yield return point;
            }
        }

        private void Changed()
        {
            Version++;
            FindLineStarts();
            File.WriteAllText(Path, Text);
        }

        private void FindLineStarts()
        {
            _lineStarts = new List<int> { 0 };
            for (int i = 0; i < Text.Length; i++)
            {
                if (Text[i] == '\n')
                    _lineStarts.Add(i + 1);
            }
        }
    }
}
