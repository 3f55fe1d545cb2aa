/*
 * Wraps single operations on an EnvDTE text document as static methods, mostly on its selection
 * and its start and end points. Each method builds a small call object that captures the document
 * and the arguments, then passes that object's AsyncDelegate to the inherited MakeCall. The call
 * object's Call method performs the one EnvDTE operation and stores any result in a field. The
 * wrapper reads that field through a property after MakeCall returns, so a returned value comes
 * from Call only if MakeCall has run it by then; otherwise the wrapper returns the constructor's
 * initial value. Many of these methods move the document's one selection, so the order in which a
 * caller makes them decides where later inserts, deletes and reads act.
 */
using System;
using System.Runtime.InteropServices;

namespace NationalInstruments.Internal.VSCodeGeneration
{
    //*************************************************************************************************
    [ClassInterface(ClassInterfaceType.None)]
    public abstract class TextDocumentAsynchronousCall : AsynchronousCall
    {
        /// <summary>
        /// Moves the selection's active point to the given line and character offset; with extend
        /// true the anchor stays where it was, so the text in between becomes selected.
        /// </summary>
        public static void SelectionMoveToLineAndOffset(EnvDTE.TextDocument textDocument, int line, int offset, bool extend)
        {
            CallSelectionMoveToLineAndOffset asyncCallObject = new CallSelectionMoveToLineAndOffset(textDocument, line, offset, extend);
            MakeCall(asyncCallObject.AsyncDelegate);
        }

        /// <summary>
        /// count is passed unchanged to TextSelection.Delete; nothing is returned, so this method
        /// does not report how much text was removed.
        /// </summary>
        public static void SelectionDelete(EnvDTE.TextDocument textDocument, int count)
        {
            CallSelectionDelete asyncCallObject = new CallSelectionDelete(textDocument, count);
            MakeCall(asyncCallObject.AsyncDelegate);
        }

        /// <summary>
        /// flags is forwarded as a plain int to TextSelection.Insert, so callers build the
        /// vsInsertFlags combination themselves and cast it.
        /// </summary>
        public static void SelectionInsert(EnvDTE.TextDocument textDocument, string text, int flags)
        {
            CallSelectionInsert asyncCallObject = new CallSelectionInsert(textDocument, text, flags);
            MakeCall(asyncCallObject.AsyncDelegate);
        }

        /// <summary>
        /// Only the text the selection covers when Call runs is reformatted, so callers select the
        /// range before making this call.
        /// </summary>
        public static void SelectionSmartFormat(EnvDTE.TextDocument textDocument)
        {
            CallSelectionSmartFormat asyncCallObject = new CallSelectionSmartFormat(textDocument);
            MakeCall(asyncCallObject.AsyncDelegate);
        }

        /// <summary>
        /// The target is a TextPoint the caller already holds, for example one returned by
        /// GetStartPoint or GetEndPoint; extend true selects the span up to it.
        /// </summary>
        public static void SelectionMoveToPoint(EnvDTE.TextDocument textDocument, EnvDTE.TextPoint textPoint, bool extend)
        {
            CallSelectionMoveToPoint asyncCallObject = new CallSelectionMoveToPoint(textDocument, textPoint, extend);
            MakeCall(asyncCallObject.AsyncDelegate);
        }

        /// <summary>
        /// findOptions is the vsFindOptions bit set passed through as an int; the search starts
        /// from the current selection.
        /// </summary>
        public static bool SelectionFindText(EnvDTE.TextDocument textDocument, string findText, int findOptions)
        {
            CallSelectionFindText asyncCallObject = new CallSelectionFindText(textDocument, findText, findOptions);
            MakeCall(asyncCallObject.AsyncDelegate);
            // Result is read only after MakeCall returns: it holds FindText's answer once Call has
            // run, and otherwise the false set in the constructor.
            return asyncCallObject.Result;
        }

        /// <summary>
        /// This public method takes (count, extend), but TextSelection.CharRight takes (extend,
        /// count); CallSelectionCharRight swaps them in Call, so both orders must stay as they are
        /// when either side is edited.
        /// </summary>
        public static void SelectionCharRight(EnvDTE.TextDocument textDocument, int count, bool extend)
        {
            CallSelectionCharRight asyncCallObject = new CallSelectionCharRight(textDocument, count, extend);
            MakeCall(asyncCallObject.AsyncDelegate);
        }

        /// <summary>
        /// Takes the same (count, extend) order as SelectionCharRight, and CallSelectionCharLeft
        /// makes the same swap before it calls CharLeft.
        /// </summary>
        public static void SelectionCharLeft(EnvDTE.TextDocument textDocument, int count, bool extend)
        {
            CallSelectionCharLeft asyncCallObject = new CallSelectionCharLeft(textDocument, count, extend);
            MakeCall(asyncCallObject.AsyncDelegate);
        }

        /// <summary>
        /// options chooses between the absolute start of the line and its first non-blank
        /// character; extend true selects the text passed over.
        /// </summary>
        public static void SelectionStartOfLine(EnvDTE.TextDocument textDocument, EnvDTE.vsStartOfLineOptions options, bool extend)
        {
            CallSelectionStartOfLine asyncCallObject = new CallSelectionStartOfLine(textDocument, options, extend);
            MakeCall(asyncCallObject.AsyncDelegate);
        }

        /// <summary>
        /// Returns a new EditPoint at the document's start that moves independently of the
        /// selection, so moving it leaves the caret where it is; the result is null if Call has not
        /// run when MakeCall returns.
        /// </summary>
        public static EnvDTE.EditPoint StartPointCreateEditPoint(EnvDTE.TextDocument textDocument)
        {
            CallStartPointCreateEditPoint asyncCallObject = new CallStartPointCreateEditPoint(textDocument);
            MakeCall(asyncCallObject.AsyncDelegate);
            return asyncCallObject.EditPointObject;
        }

        /// <summary>
        /// Works like StartPointCreateEditPoint but places the EditPoint at the document's end,
        /// which suits appending text.
        /// </summary>
        public static EnvDTE.EditPoint EndPointCreateEditPoint(EnvDTE.TextDocument textDocument)
        {
            CallEndPointCreateEditPoint asyncCallObject = new CallEndPointCreateEditPoint(textDocument);
            MakeCall(asyncCallObject.AsyncDelegate);
            return asyncCallObject.EditPointObject;
        }

        /// <summary>
        /// Moves the active point to the end of its current line; extend true selects from the
        /// anchor to there.
        /// </summary>
        public static void SelectionEndOfLine(EnvDTE.TextDocument textDocument, bool extend)
        {
            CallSelectionEndOfLine asyncCallObject = new CallSelectionEndOfLine(textDocument, extend);
            MakeCall(asyncCallObject.AsyncDelegate);
        }

        /// <summary>
        /// Returns the selected text; if Call has not run by the time MakeCall returns, the result
        /// is String.Empty, not null.
        /// </summary>
        public static string SelectionText(EnvDTE.TextDocument textDocument)
        {
            CallSelectionText asyncCallObject = new CallSelectionText(textDocument);
            MakeCall(asyncCallObject.AsyncDelegate);
            return asyncCallObject.Text;
        }

        /// <summary>
        /// Unlike SelectionCharRight and SelectionCharLeft, this wrapper already takes (extend,
        /// count), the order TextSelection.LineDown expects. Callers must therefore check the
        /// argument order of each wrapper.
        /// </summary>
        public static void SelectionLineDown(EnvDTE.TextDocument textDocument, bool extend, int count)
        {
            CallSelectionLineDown asyncCallObject = new CallSelectionLineDown(textDocument, extend, count);
            MakeCall(asyncCallObject.AsyncDelegate);
        }

        /// <summary>
        /// Moves to the first position of the document; with extend true, the selection grows from
        /// the anchor to there.
        /// </summary>
        public static void SelectionStartOfDocument(EnvDTE.TextDocument textDocument, bool extend)
        {
            CallSelectionStartOfDocument asyncCallObject = new CallSelectionStartOfDocument(textDocument, extend);
            MakeCall(asyncCallObject.AsyncDelegate);
        }

        /// <summary>
        /// Moves to the last position of the document, with the same extend rule as
        /// SelectionStartOfDocument.
        /// </summary>
        public static void SelectionEndOfDocument(EnvDTE.TextDocument textDocument, bool extend)
        {
            CallSelectionEndOfDocument asyncCallObject = new CallSelectionEndOfDocument(textDocument, extend);
            MakeCall(asyncCallObject.AsyncDelegate);
        }

        /// <summary>
        /// Returns the document's EndPoint object itself, not a new EditPoint made from it as
        /// EndPointCreateEditPoint does; the result is null if Call has not run.
        /// </summary>
        public static EnvDTE.TextPoint GetEndPoint(EnvDTE.TextDocument textDocument)
        {
            CallGetEndPoint asyncCallObject = new CallGetEndPoint(textDocument);
            MakeCall(asyncCallObject.AsyncDelegate);
            return asyncCallObject.EndPoint;
        }

        /// <summary>
        /// Returns the document's StartPoint object itself, not a new EditPoint made from it; the
        /// result is null if Call has not run.
        /// </summary>
        public static EnvDTE.TextPoint GetStartPoint(EnvDTE.TextDocument textDocument)
        {
            CallGetStartPoint asyncCallObject = new CallGetStartPoint(textDocument);
            MakeCall(asyncCallObject.AsyncDelegate);
            return asyncCallObject.StartPoint;
        }

        /// <summary>
        /// Returns the one-based character column of the selection's active end. The constructor
        /// sets 0, which a completed Call never produces, so 0 means Call did not run.
        /// </summary>
        public static int SelectionActivePointLineCharOffset(EnvDTE.TextDocument textDocument)
        {
            CallSelectionActivePointLineCharOffset asyncCallObject = new CallSelectionActivePointLineCharOffset(textDocument);
            MakeCall(asyncCallObject.AsyncDelegate);
            return asyncCallObject.LineCharOffset;
        }

        /// <summary>
        /// TopPoint is whichever end of the selection comes first in the document, the anchor or
        /// the active point. It is a VirtualPoint, so it can stand for a position past the end of a
        /// line.
        /// </summary>
        public static EnvDTE.VirtualPoint SelectionGetTopPoint(EnvDTE.TextDocument textDocument)
        {
            CallSelectionGetTopPoint asyncCallObject = new CallSelectionGetTopPoint(textDocument);
            MakeCall(asyncCallObject.AsyncDelegate);
            return asyncCallObject.TopPoint;
        }

        //---------------------------------------------------------------------------------------------
        protected abstract class TextDocumentAsyncCallObject : AsyncCallObject
        {
            /// <summary>
            /// Every derived call object acts on this document, which is set once at construction;
            /// null is not checked here, so a null document throws only when Call dereferences it.
            /// </summary>
            protected EnvDTE.TextDocument _textDocument;

            protected TextDocumentAsyncCallObject(EnvDTE.TextDocument textDocument)
            {
                _textDocument = textDocument;
            }

            /// <summary>
            /// Declaring Call abstract again makes each derived call object supply the single
            /// EnvDTE operation it wraps.
            /// </summary>
            public override abstract void Call();
        }

        //---------------------------------------------------------------------------------------------
        protected class CallSelectionMoveToLineAndOffset : TextDocumentAsyncCallObject
        {
            /// <summary>
            /// The constructor sets these fields once and only Call reads them, so each call object
            /// carries one request from its wrapper until MakeCall runs it.
            /// </summary>
            private int _line;
            private int _offset;
            private bool _extend;

            public CallSelectionMoveToLineAndOffset(EnvDTE.TextDocument textDocument, int line, int offset, bool extend) : 
                base(textDocument) 
            {
                _line = line;
                _offset = offset;
                _extend = extend;
            }

            public override void Call()
            {
                _textDocument.Selection.MoveToLineAndOffset(_line, _offset, _extend);
            }
        }

        //---------------------------------------------------------------------------------------------
        protected class CallSelectionDelete : TextDocumentAsyncCallObject
        {
            private int _count;

            public CallSelectionDelete(EnvDTE.TextDocument textDocument, int count) : 
                base(textDocument) 
            {
                _count = count;
            }

            public override void Call()
            {
                _textDocument.Selection.Delete(_count);
            }
        }

        //---------------------------------------------------------------------------------------------
        protected class CallSelectionInsert : TextDocumentAsyncCallObject
        {
            private string _text;
            private int _flags;

            public CallSelectionInsert(EnvDTE.TextDocument textDocument, string text, int flags) : 
                base(textDocument) 
            {
                _text = text;
                _flags = flags;
            }

            public override void Call()
            {
                // Whether Insert replaces the selected text, and whether the new text ends up
                // selected, depends on the bits in _flags.
                _textDocument.Selection.Insert(_text, _flags);
            }
        }

        //---------------------------------------------------------------------------------------------
        protected class CallSelectionSmartFormat : TextDocumentAsyncCallObject
        {
            public CallSelectionSmartFormat(EnvDTE.TextDocument textDocument) : 
                base(textDocument) 
            {
            }

            public override void Call()
            {
                _textDocument.Selection.SmartFormat();
            }
        }

        //---------------------------------------------------------------------------------------------
        protected class CallSelectionMoveToPoint : TextDocumentAsyncCallObject
        {
            private EnvDTE.TextPoint _textPoint;
            private bool _extend;

            public CallSelectionMoveToPoint(EnvDTE.TextDocument textDocument, 
                                            EnvDTE.TextPoint textPoint,
                                            bool extend) : 
                base(textDocument) 
            {
                _textPoint = textPoint;
                _extend = extend;
            }

            public override void Call()
            {
                _textDocument.Selection.MoveToPoint(_textPoint, _extend);
            }
        }

        //---------------------------------------------------------------------------------------------
        protected class CallSelectionFindText : TextDocumentAsyncCallObject
        {
            private string _findText;
            private int _findOptions;
            /// <summary>
            /// Only Call writes this field, and the wrapper reads it through Result.
            /// </summary>
            private bool _result;
            public bool Result
            {
                get { return _result; }
            }

            public CallSelectionFindText(EnvDTE.TextDocument textDocument, 
                                         string findText,
                                         int findOptions) : 
                base(textDocument) 
            {
                _findText = findText;
                _findOptions = findOptions;
                // Because _result starts at false, a search that never ran looks the same as a
                // search that found nothing.
                _result = false;
            }

            public override void Call()
            {
                // TextSelection.FindText returns true on a match and then moves the selection onto
                // the matched text.
                _result = _textDocument.Selection.FindText(_findText, _findOptions);
            }
        }

        //---------------------------------------------------------------------------------------------
        protected class CallSelectionCharRight : TextDocumentAsyncCallObject
        {
            private int _count;
            private bool _extend;
            public CallSelectionCharRight(EnvDTE.TextDocument textDocument, 
                                          int count,
                                          bool extend) : 
                base(textDocument) 
            {
                _count = count;
                _extend = extend;
            }

            public override void Call()
            {
                // Reorders the stored values into CharRight's (extend, count) signature.
                _textDocument.Selection.CharRight(_extend, _count);
            }
        }

        //---------------------------------------------------------------------------------------------
        protected class CallSelectionCharLeft : TextDocumentAsyncCallObject
        {
            private int _count;
            private bool _extend;
            public CallSelectionCharLeft(EnvDTE.TextDocument textDocument, 
                                         int count,
                                         bool extend) : 
                base(textDocument) 
            {
                _count = count;
                _extend = extend;
            }

            public override void Call()
            {
                // Makes the same reorder for CharLeft's (extend, count) signature.
                _textDocument.Selection.CharLeft(_extend, _count);
            }
        }

        //---------------------------------------------------------------------------------------------
        protected class CallSelectionStartOfLine : TextDocumentAsyncCallObject
        {
            private EnvDTE.vsStartOfLineOptions _options;
            private bool _extend;

            public CallSelectionStartOfLine(EnvDTE.TextDocument textDocument,
                                            EnvDTE.vsStartOfLineOptions options,
                                            bool extend) : 
                base(textDocument) 
            {
                _options = options;
                _extend = extend;
            }

            public override void Call()
            {
                _textDocument.Selection.StartOfLine(_options, _extend);
            }
        }

        //---------------------------------------------------------------------------------------------
        protected class CallStartPointCreateEditPoint : TextDocumentAsyncCallObject
        {
            private EnvDTE.EditPoint _editPoint;
            public EnvDTE.EditPoint EditPointObject
            {
                get { return _editPoint; }
            }

            public CallStartPointCreateEditPoint(EnvDTE.TextDocument textDocument) : 
                base(textDocument) 
            {
                // Stays null until Call stores the new point, and that null is what the wrapper
                // returns if Call has not run.
                _editPoint = null;
            }

            public override void Call()
            {
                // Each run creates a new EditPoint, so two calls to StartPointCreateEditPoint give
                // two points that move independently.
                _editPoint = _textDocument.StartPoint.CreateEditPoint();
            }
        }

        //---------------------------------------------------------------------------------------------
        protected class CallEndPointCreateEditPoint : TextDocumentAsyncCallObject
        {
            private EnvDTE.EditPoint _editPoint;
            public EnvDTE.EditPoint EditPointObject
            {
                get { return _editPoint; }
            }

            public CallEndPointCreateEditPoint(EnvDTE.TextDocument textDocument) : 
                base(textDocument) 
            {
                _editPoint = null;
            }

            public override void Call()
            {
                // Each run creates a new EditPoint at the document's end, independent of any
                // earlier one.
                _editPoint = _textDocument.EndPoint.CreateEditPoint();
            }
        }

        //---------------------------------------------------------------------------------------------
        protected class CallSelectionEndOfLine : TextDocumentAsyncCallObject
        {
            private bool _extend;

            public CallSelectionEndOfLine(EnvDTE.TextDocument textDocument, 
                                            bool extend) : 
                base(textDocument) 
            {
                _extend = extend;
            }

            public override void Call()
            {
                _textDocument.Selection.EndOfLine(_extend);
            }
        }

        //---------------------------------------------------------------------------------------------
        protected class CallSelectionText : TextDocumentAsyncCallObject
        {
            private string _text;
            public string Text
            {
                get { return _text; }
            }

            public CallSelectionText(EnvDTE.TextDocument textDocument) : 
                base(textDocument) 
            {
                // Starting from String.Empty lets callers use SelectionText's result without a
                // null check, even when Call did not run.
                _text = String.Empty;
            }

            public override void Call()
            {
                _text = _textDocument.Selection.Text;
            }
        }

        //---------------------------------------------------------------------------------------------
        protected class CallSelectionLineDown : TextDocumentAsyncCallObject
        {
            private bool _extend;
            private int _count;

            public CallSelectionLineDown(EnvDTE.TextDocument textDocument,
                                         bool extend,
                                         int count) : 
                base(textDocument) 
            {
                _extend = extend;
                _count = count;
            }

            public override void Call()
            {
                // LineDown moves the active point down _count lines; with _extend true, it keeps
                // the anchor and selects the lines passed over.
                _textDocument.Selection.LineDown(_extend, _count);
            }
        }

        //---------------------------------------------------------------------------------------------
        protected class CallSelectionStartOfDocument : TextDocumentAsyncCallObject
        {
            private bool _extend;

            public CallSelectionStartOfDocument(EnvDTE.TextDocument textDocument, 
                                            bool extend) : 
                base(textDocument) 
            {
                _extend = extend;
            }

            public override void Call()
            {
                _textDocument.Selection.StartOfDocument(_extend);
            }
        }

        //---------------------------------------------------------------------------------------------
        protected class CallSelectionEndOfDocument : TextDocumentAsyncCallObject
        {
            private bool _extend;

            public CallSelectionEndOfDocument(EnvDTE.TextDocument textDocument, 
                                            bool extend) : 
                base(textDocument) 
            {
                _extend = extend;
            }

            public override void Call()
            {
                _textDocument.Selection.EndOfDocument(_extend);
            }
        }

        //---------------------------------------------------------------------------------------------
        protected class CallGetEndPoint : TextDocumentAsyncCallObject
        {
            private EnvDTE.TextPoint _endPoint;
            public EnvDTE.TextPoint EndPoint
            {
                get { return _endPoint; }
            }

            public CallGetEndPoint(EnvDTE.TextDocument textDocument) : 
                base(textDocument) 
            {
                _endPoint = null;
            }

            public override void Call()
            {
                // Stores the document's own EndPoint object; a caller that needs to edit from
                // there uses EndPointCreateEditPoint instead.
                _endPoint = _textDocument.EndPoint;
            }
        }

        //---------------------------------------------------------------------------------------------
        protected class CallGetStartPoint : TextDocumentAsyncCallObject
        {
            private EnvDTE.TextPoint _startPoint;
            public EnvDTE.TextPoint StartPoint
            {
                get { return _startPoint; }
            }

            public CallGetStartPoint(EnvDTE.TextDocument textDocument) : 
                base(textDocument) 
            {
                _startPoint = null;
            }

            public override void Call()
            {
                _startPoint = _textDocument.StartPoint;
            }
        }

        //---------------------------------------------------------------------------------------------
        protected class CallSelectionActivePointLineCharOffset : TextDocumentAsyncCallObject
        {
            private int _lineCharOffset;
            public int LineCharOffset
            {
                get { return _lineCharOffset; }
            }

            public CallSelectionActivePointLineCharOffset(EnvDTE.TextDocument textDocument) : 
                base(textDocument) 
            {
                _lineCharOffset = 0;
            }

            public override void Call()
            {
                // ActivePoint is the end of the selection that moves, which is not always its top;
                // compare SelectionGetTopPoint.
                _lineCharOffset = _textDocument.Selection.ActivePoint.LineCharOffset;
            }
        }

        //---------------------------------------------------------------------------------------------
        protected class CallSelectionGetTopPoint : TextDocumentAsyncCallObject
        {
            private EnvDTE.VirtualPoint _topPoint;
            public EnvDTE.VirtualPoint TopPoint
            {
                get { return _topPoint; }
            }

            public CallSelectionGetTopPoint(EnvDTE.TextDocument textDocument) : 
                base(textDocument) 
            {
                _topPoint = null;
            }

            public override void Call()
            {
                _topPoint = _textDocument.Selection.TopPoint;
            }
        }
    }
}
