/*
 * Tokenizes CSV text from a StreamReader one value at a time, handling quoted values and several
 * line-end characters. After every GetNextValue or SkipNextValue call, EOL and EOF tell the caller
 * whether that value ended a line or the input. Both methods share ParseEndOfValue, which reads
 * the character after a value and sets those flags. The file-name constructors open the file
 * themselves and mark the stream as owned, so Dispose closes it only in that case.
 */
using System;
using System.IO;
using System.Text;

namespace Seltalia.Client
{
    public class CsvStream : IDisposable
    {
        public const char DEFAULT_VALUE_DELIMITER = ',';

        public const char DEFAULT_TEXT_DELIMITER = '"'; 

        private readonly char valueDelimiter;

        private readonly char textDelimiter;

        private StreamReader csvStream;

        /// <summary>
        /// True only when this object opened the file. A StreamReader passed in by the caller is
        /// left open by Dispose.
        /// </summary>
        private bool ownStream;

        public CsvStream(StreamReader csvStream, char valueDelimiter = DEFAULT_VALUE_DELIMITER, char textDelimiter = DEFAULT_TEXT_DELIMITER)
        {
            this.csvStream = csvStream;
            this.valueDelimiter = valueDelimiter;
            this.textDelimiter = textDelimiter;
            // A fresh stream counts as sitting at the start of a line, which
            // CsvLineReader.ReadLine asserts before reading a row.
            this.EOL = true;
            this.EOF = false;
        }

        public CsvStream(string filename, Encoding encoding, char valueDelimiter = DEFAULT_VALUE_DELIMITER, char textDelimiter = DEFAULT_TEXT_DELIMITER)
            : this(new StreamReader(new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), encoding), valueDelimiter, textDelimiter)
        {
            this.ownStream = true;
        }

        public CsvStream(string filename, char valueDelimiter = DEFAULT_VALUE_DELIMITER, char textDelimiter = DEFAULT_TEXT_DELIMITER)
            : this(filename, Encoding.UTF8, valueDelimiter, textDelimiter)
        {
        }

        public bool EOL { get; private set; }

        public bool EOF { get; private set; }

        /// <summary>
        /// Returns the next value with its quotes removed and doubled quotes collapsed. For the
        /// input "a""b",x the call returns a"b and leaves EOL false.
        /// </summary>
        public string GetNextValue()
        {
            StringBuilder buffer = new StringBuilder();

            int character = csvStream.Read();
            // A value is quoted only if its first character is the text delimiter.
            bool quoted = this.textDelimiter == character;

            if (quoted)
            {
                while (true)
                {
                    character = csvStream.Read();
                    // A quote either closes the value or, if another quote follows, stands for a
                    // literal quote. End of input inside quotes also ends the value.
                    if (character == textDelimiter || character == -1)
                    {
                        character = csvStream.Read();
                        if (character == textDelimiter)
                        {
                            buffer.Append(textDelimiter);
                        }
                        else
                        {
                            // The character after the closing quote must be a delimiter, a line
                            // end or end of input; otherwise an error is logged and the value is
                            // still returned.
                            if (!ParseEndOfValue(character))
                            {
                                LoggingBase<UnityEngine.Object>.Error("Invalid format in csv stream, a quoted value was not followed by any kind of value seperator");
                            }

                            return buffer.ToString();
                        }
                    }
                    else
                    {
                        buffer.Append((char)character);
                    }
                }
            }
            else
            {
                // Unquoted values run until ParseEndOfValue accepts the current character. A value
                // that is at end of input from the start returns an empty string with EOF set.
                do
                {
                    if (ParseEndOfValue(character))
                    {
                        return buffer.ToString();
                    }
                    LoggingBase<UnityEngine.Object>.Assert(character != textDelimiter, "Found a text delimiter in an unquoted value of a csv stream");
                    buffer.Append((char)character);
                    character = csvStream.Read();
                } while (true);
            }
        }

        /// <summary>
        /// Consumes the next value with the same rules as GetNextValue but builds no string. It
        /// updates EOL and EOF the same way.
        /// </summary>
        public void SkipNextValue()
        {
            int character = csvStream.Read();
            bool quoted = this.textDelimiter == character;

            if (quoted)
            {
                // The inner loop stops at a quote or end of input. A following quote means an
                // escaped quote, so scanning continues inside the value.
                do
                {
                    while ((character = csvStream.Read()) != textDelimiter && character != -1);

                    character = csvStream.Read();
                } while (textDelimiter == character);

                if (!ParseEndOfValue(character))
                {
                    LoggingBase<UnityEngine.Object>.Error("Invalid format in csv stream, a quoted value was not followed by any kind of value seperator");
                }
            }
            else
            {
                do
                {
                    if (ParseEndOfValue(character))
                    {
                        return;
                    }
                    LoggingBase<UnityEngine.Object>.Assert(character != textDelimiter, "Found a text delimiter in an unquoted value of a csv stream");
                    character = csvStream.Read();
                } while (true);
            }
        }

        /// <summary>
        /// Decides whether a just-read character ends the current value, and records whether it
        /// also ended the line or the input.
        /// </summary>
        private bool ParseEndOfValue(int read)
        {
            if (read == valueDelimiter)
            {
                EOL = false;
                EOF = false;
                return true;
            }
            // Besides carriage return and line feed, these other code points are also treated as
            // line ends.
            if ((read ==   13) || // Carriage Return
                (read ==   10) || // Line Feed
                (read ==   11) || 
                (read ==   12) || 
                (read ==  133) || 
                (read == 8232) || 
                (read == 8233))
            {
                // Consumes the line feed after a carriage return so that CRLF counts as one line
                // end instead of producing an empty line.
                if ((read == 13) &&
                    (csvStream.Peek() == 10)) // Line Feed
                {
                    csvStream.Read();
                }
                EOL = true;
                EOF = false;
                return true;
            }
            // StreamReader.Read returns -1 at end of input, which ends both the line and the file.
            if (read == -1)
            {
                EOL = true;
                EOF = true;
                return true;
            }
            EOL = false;
            EOF = false;
            return false;
        }

        public void Dispose()
        {
            if (ownStream && csvStream != null)
            {
                csvStream.Close();
            }
            csvStream = null;
        }
    }
}
