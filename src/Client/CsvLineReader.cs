/*
 * Reads a CSV file one row at a time and exposes only the caller's requested columns. The
 * constructor consumes the header row from a CsvStream and finds the column of each requested
 * header, matching case-insensitively on the trimmed name. It then sorts those columns so that
 * ReadLine can walk each row once, left to right, calling GetNextValue or SkipNextValue on the
 * stream. Values are then looked up by header name or by the header's position in the requested
 * list.
 */
using System;
using System.Collections.Generic;

namespace Seltalia.Client
{
    // Low level csv reader that uses a CsvStream to actually read the csv file piece by piece
    // but this clas handles duplicated header entries and makes lookups
    public class CsvLineReader
    {
        /// <summary>
        /// Maps each requested header name to its position in columnHeaders; if a name is listed
        /// twice, its last position wins.
        /// </summary>
        private Dictionary<string, int> headerToIndex = new Dictionary<string, int>();
        private CsvStream csvStream;
        private int headerCount;
        private string[] lineData;
        /// <summary>
        /// For each requested header, the zero-based file column where it was found, or
        /// int.MaxValue if the header row lacked it.
        /// </summary>
        private int[] indexes;
        /// <summary>
        /// Holds the found columns sorted ascending, so missing headers (int.MaxValue) end up last.
        /// orderedHeaderindexes is sorted in step with it and records which requested header each
        /// column fills.
        /// </summary>
        private int[] orderedIndexes;
        private int[] orderedHeaderindexes;

        public CsvLineReader(CsvStream csvStream, string[] columnHeaders)
        {
            this.csvStream = csvStream;
            this.headerCount = columnHeaders.Length;
            indexes = new int[headerCount];

            int j;
            for (j = 0; j < headerCount; j++)
            {
                headerToIndex[columnHeaders[j]] = j;
                indexes[j] = int.MaxValue;
            }

            this.lineData = new string[headerCount];    // default string is null, reset with memset later

            // Determine the indexes of all columns that should be read
            int index = 0;
            // Consumes exactly the first line of the stream. When it stops, the stream sits at the
            // start of the first data row, as ReadLine expects.
            do
            {
                string columnName = csvStream.GetNextValue().Trim();
                for (int i = 0; i < headerCount; i++)
                {
                    if (columnHeaders[i].Equals(columnName, StringComparison.OrdinalIgnoreCase))
                    {
                        // Another file column with a name that is already matched only raises
                        // HasDuplicateHeaders; the first occurrence keeps the slot.
                        if (indexes[i] != int.MaxValue)
                        {
                            HasDuplicateHeaders = true;
                        }
                        else
                        {
                            indexes[i] = index;
                        }
                    }
                }
                index++;
                // Stops before a real column could reach int.MaxValue, which stands for "not
                // found".
                if (index == int.MaxValue)
                {
                    break;
                }
            } while (!csvStream.EOF && !csvStream.EOL);

            orderedIndexes = new int[headerCount];
            orderedHeaderindexes = new int[headerCount];
            for (int i = 0; i < headerCount; i++)
            {
                orderedIndexes[i] = indexes[i];
                orderedHeaderindexes[i] = i;
            }

            // Sorts the keys and carries the header positions along. For requested {"B","A"} and a
            // file header "A,X,B", indexes is {2,0}, giving orderedIndexes {0,2} and
            // orderedHeaderindexes {1,0}.
            Array.Sort(orderedIndexes, orderedHeaderindexes);
        }

        public bool HasDuplicateHeaders
        {
            get; private set;
        }

        public bool AllHeadersFound 
        {
            get { return headerToIndex.Count == indexes.Length; } 
        }

        /// <summary>
        /// Set by ReadLine. It is true when every requested column of the row was null or empty,
        /// for example the blank read after a trailing newline at the end of the file.
        /// </summary>
        public bool EmptyLine { get; private set; }

        /// <summary>
        /// Returns false only when the stream already hit end of file; otherwise it fills lineData
        /// for one row and leaves the stream at the start of the next.
        /// </summary>
        public bool ReadLine()
        {
            EmptyLine = true;
            if (csvStream.EOF)
            {
                return false;
            }

            // Precondition: the previous read ended a line, so the row starts at column 0.
            LoggingBase<UnityEngine.Object>.Assert(csvStream.EOL);

            // read new row

            Array.Clear(lineData, 0, headerCount);  // reset old data

            int index = 0;
            for (int i = 0; i < headerCount; i++)
            {
                // Skips the unrequested columns that come before the next wanted one.
                while (index < orderedIndexes[i])
                {
                    csvStream.SkipNextValue();
                    index++;
                    // If the row is shorter than expected, the rest of the requested values stay
                    // null from the clear above.
                    if (csvStream.EOL)
                    {
                        return true;
                    }
                }

                if (orderedIndexes[i] == int.MaxValue)
                {
                    break;
                }

                string value = csvStream.GetNextValue();
                if (EmptyLine && !string.IsNullOrEmpty(value))
                {
                    EmptyLine = false;
                }
                lineData[orderedHeaderindexes[i]] = value;
                index++;
                if (csvStream.EOL)
                {
                    return true;
                }
            }

            // Consumes any columns after the last wanted one so the next call begins on a fresh
            // line.
            while (!csvStream.EOL)
            {
                csvStream.SkipNextValue();
            }

            return true;
        }

        public string this[string header]
        {
            // Looks up the exact name given in the constructor (case-sensitive dictionary key). An
            // unknown name throws KeyNotFoundException, and a missing column returns null.
            get { return lineData[headerToIndex[header]]; }
        }

        public string this[int index]
        {
            get { return lineData[index]; }
        }
    }
}
