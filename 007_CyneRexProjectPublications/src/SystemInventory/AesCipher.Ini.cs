/*
 * Provides the INI-style reading pieces nested inside AesCipher: static helpers on IniException
 * that forward loosely typed arguments to formatting, serialization and reader calls, an IniEntry
 * holder for one parsed name/value/comment line, and an IniReader that pulls entries from a
 * TextReader. IniReader keeps the current entry's name, value and comment in reusable
 * StringBuilders plus a kind flag, so each read replaces the previous entry's data. Callers move
 * through the input with ReadEntry, ReadNext or SkipToContent, then read the fields through the
 * getters before the next read.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

namespace SystemInventory
{
    internal sealed partial class AesCipher
    {
        internal sealed partial class IniException : SystemException
        {
            /// <summary>
            /// Every argument arrives as object and is cast back here, so a wrong runtime type
            /// surfaces as an InvalidCastException at the call rather than at compile time.
            /// </summary>
            internal static object FormatWithProvider(object provider, object format, object args)
            {
                return string.Format((IFormatProvider)provider, (string)format, (object[])args);
            }

            internal static void SerializeExceptionData(object exception, object info, StreamingContext context)
            {
                ((Exception)exception).GetObjectData((SerializationInfo)info, context);
            }

            /// <summary>
            /// Gives the current line counter of an IniReader, which lets an exception report where
            /// in the input it was raised.
            /// </summary>
            internal static int GetReaderLineNumber(object reader)
            {
                return ((IniReader)reader).GetLineNumber();
            }

            internal static void AddIntValue(object info, object name, int value)
            {
                ((SerializationInfo)info).AddValue((string)name, value);
            }
        }

        internal class FormatVersionAttribute : Attribute
        {
            public FormatVersionAttribute(ulong version)
            {
            }
        }

        [FormatVersion(9223372036854775908UL)]
        internal class IniEntry
        {
            /// <summary>
            /// A freshly created entry starts as Empty with empty name and value, but the comment
            /// stays null until one is set.
            /// </summary>
            private TokenKind kind = TokenKind.Empty;
            private string name = "";
            private string value = "";
            private string comment;

            public TokenKind GetKind()
            {
                return kind;
            }

            public void SetKind(TokenKind newKind)
            {
                kind = newKind;
            }

            public string GetValue()
            {
                return value;
            }

            public void SetValue(string newValue)
            {
                value = newValue;
            }

            public string Name
            {
                get
                {
                    return name;
                }
            }

            public string GetComment()
            {
                return comment;
            }

            public void SetComment(string newComment)
            {
                comment = newComment;
            }

            /// <summary>
            /// Protected internal, so entries are built by this assembly or by derived types; the
            /// name is fixed here, since only kind, value and comment have setters afterwards.
            /// </summary>
            protected internal IniEntry(string name, string value, TokenKind kind, string comment)
            {
                this.name = name;
                this.value = value;
                this.kind = kind;
                this.comment = comment;
            }
        }

        internal partial class IniReader : IDisposable
        {
            private int lineNumber = 1;
            private int position = 1;
            private TokenKind kind = TokenKind.Empty;
            private TextReader reader;
            private bool endOfFile;
            /// <summary>
            /// These three builders are reused across reads; FlushBuffers empties them rather than
            /// allocating new ones.
            /// </summary>
            private StringBuilder nameBuilder = new StringBuilder();
            private StringBuilder valueBuilder = new StringBuilder();
            private StringBuilder commentBuilder = new StringBuilder();
            private ReaderState state = ReaderState.Initial;
            private bool hasComment;
            private bool disposed;
            private bool quoteOpen;
            private bool skipBlankLines = true;
            /// <summary>
            /// Defaults: ';' marks a comment and '=' separates a name from its value.
            /// </summary>
            private char[] commentDelimiters = new char[] { ';' };
            private char[] pairSeparators = new char[] { '=' };

            public string Name
            {
                get
                {
                    return nameBuilder.ToString();
                }
            }

            public string GetValue()
            {
                return valueBuilder.ToString();
            }

            public TokenKind GetKind()
            {
                return kind;
            }

            /// <summary>
            /// Returns null when the current entry carried no comment, which keeps "no comment"
            /// apart from an empty comment that yields "".
            /// </summary>
            public string GetComment()
            {
                if (!hasComment)
                {
                    return null;
                }
                return commentBuilder.ToString();
            }

            public int GetLineNumber()
            {
                return lineNumber;
            }

            public int GetPosition()
            {
                return position;
            }

            public bool GetEndOfFile()
            {
                return endOfFile;
            }

            public void SetEndOfFile(bool value)
            {
                endOfFile = value;
            }

            public ReaderState GetState()
            {
                return state;
            }

            public bool GetQuoteOpen()
            {
                return quoteOpen;
            }

            public void SetQuoteOpen(bool value)
            {
                quoteOpen = value;
            }

            public bool GetSkipBlankLines()
            {
                return skipBlankLines;
            }

            public void SetSkipBlankLines(bool value)
            {
                skipBlankLines = value;
            }

            public IniReader(string filePath)
            {
                reader = new StreamReader(filePath);
            }

            public IniReader(TextReader textReader)
            {
                reader = textReader;
            }

            /// <summary>
            /// Does nothing and returns false once the state is EndOfFile or Closed; otherwise it
            /// marks the reader Interactive before delegating to ReadLine.
            /// </summary>
            public bool ReadEntry()
            {
                bool result = false;
                if (state != ReaderState.EndOfFile && state != ReaderState.Closed)
                {
                    state = ReaderState.Interactive;
                    result = ReadLine();
                }
                return result;
            }

            /// <summary>
            /// Keeps reading until an entry of kind Section is current or a read returns false; for
            /// example Key, Key, Section stops on the third read and returns true.
            /// </summary>
            public bool ReadNext()
            {
                bool result = ReadEntry();
                while (result && kind != TokenKind.Section)
                {
                    result = ReadEntry();
                }
                return result;
            }

            /// <summary>
            /// Stops on the first Key and returns the read's result, but a Section forces false so
            /// the scan never crosses into the next section. The kind is checked before the result,
            /// so a failed read that leaves kind as Section still reports false through the first
            /// branch.
            /// </summary>
            public bool SkipToContent()
            {
                bool result;
                while (true)
                {
                    result = ReadEntry();
                    if (kind == TokenKind.Section)
                    {
                        result = false;
                        break;
                    }
                    if (kind == TokenKind.Key || !result)
                    {
                        break;
                    }
                }
                return result;
            }

            /// <summary>
            /// Clears the current entry, sets the state to Closed so later ReadEntry calls return
            /// false, and closes the underlying reader if there is one.
            /// </summary>
            public void ReadNextLine()
            {
                FlushBuffers();
                state = ReaderState.Closed;
                if (reader != null)
                {
                    reader.Close();
                }
            }

            public void Dispose()
            {
                Dispose(true);
            }

            /// <summary>
            /// Always hands back a new zero-length array.
            /// </summary>
            public char[] GetNoDelimiters()
            {
                return new char[0];
            }

            public void SetIgnoredChars(char[] chars)
            {
            }

            /// <summary>
            /// Returns a copy, so changing the returned array leaves the reader's separators as
            /// they were.
            /// </summary>
            public char[] CopyPairSeparators()
            {
                char[] result = new char[pairSeparators.Length];
                Array.Copy(pairSeparators, 0, result, 0, pairSeparators.Length);
                return result;
            }

            /// <summary>
            /// An empty array is rejected with an ArgumentException. The array given is stored as
            /// is, so later changes the caller makes to it are seen by the reader.
            /// </summary>
            public void SetPairSeparators(char[] separators)
            {
                if (separators.Length < 1)
                {
                    throw new ArgumentException("");
                }
                pairSeparators = separators;
            }

            /// <summary>
            /// The disposed flag makes repeat calls do nothing after the first. The finalizer is
            /// suppressed only on the explicit (disposing) path.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (!disposed)
                {
                    reader.Close();
                    disposed = true;
                    if (disposing)
                    {
                        GC.SuppressFinalize(this);
                    }
                }
            }

            /// <summary>
            /// Resets the builders, kind and comment flag together, so the getters never mix data
            /// from two entries; GetComment returns null afterwards because hasComment is false.
            /// </summary>
            private void FlushBuffers()
            {
                nameBuilder.Remove(0, nameBuilder.Length);
                valueBuilder.Remove(0, valueBuilder.Length);
                commentBuilder.Remove(0, commentBuilder.Length);
                kind = TokenKind.Empty;
                hasComment = false;
            }
        }
    }
}
