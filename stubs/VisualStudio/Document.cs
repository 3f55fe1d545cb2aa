// Stand-in of Visual Studio, not Visual Studio: an opened file (Document), its text (TextDocument) and the
// caret (TextSelection), with the members that the library and the example call.
using System;

namespace VisualStudioStandIn
{
    public class Document : AutomationObject
    {
        private readonly TextDocument _textDocument;

        internal Document(TextBuffer buffer)
        {
            _textDocument = new TextDocument(buffer);
        }

        protected override Type InterfaceType
        {
            get { return typeof(EnvDTE.Document); }
        }

        /// <summary>The document's "TextDocument" object; there is no other kind here.</summary>
        public object Object(string modelKind)
        {
            if (modelKind != "TextDocument")
                throw Failure("The Visual Studio stand-in has no document object of kind " + modelKind);
            return _textDocument;
        }
    }

    public class TextDocument : AutomationObject
    {
        private readonly TextBuffer _buffer;
        private readonly TextSelection _selection;

        internal TextDocument(TextBuffer buffer)
        {
            _buffer = buffer;
            _selection = new TextSelection(buffer.CreatePoint(0));
        }

        protected override Type InterfaceType
        {
            get { return typeof(EnvDTE.TextDocument); }
        }

        public Point StartPoint
        {
            get { return _buffer.CreatePoint(0); }
        }

        public Point EndPoint
        {
            get { return _buffer.CreatePoint(_buffer.Text.Length); }
        }

        public TextSelection Selection
        {
            get { return _selection; }
        }
    }

    /// <summary>The caret of a document; it moves with the edits before it like any text point.</summary>
    public class TextSelection : AutomationObject
    {
        private readonly Point _activePoint;

        internal TextSelection(Point activePoint)
        {
            _activePoint = activePoint;
        }

        protected override Type InterfaceType
        {
            get { return typeof(EnvDTE.TextSelection); }
        }

        public Point ActivePoint
        {
            get { return _activePoint; }
        }

        /// <summary>Moves the caret; there is no selection to extend, as nothing shows it.</summary>
        public void MoveToPoint(Point point, bool extend)
        {
            _activePoint.MoveToPoint(point);
        }

        /// <summary>Moves the caret to the start of its line, or to the first text on it.</summary>
        public void StartOfLine(EnvDTE.vsStartOfLineOptions where, bool extend)
        {
            _activePoint.StartOfLine();
            if (where == EnvDTE.vsStartOfLineOptions.vsStartOfLineOptionsFirstText)
            {
                int end = _activePoint.Buffer.LineEnd(_activePoint.Line);
                while (_activePoint.Offset < end && char.IsWhiteSpace(_activePoint.Buffer.Text[_activePoint.Offset]))
                    _activePoint.Offset++;
            }
        }
    }
}
