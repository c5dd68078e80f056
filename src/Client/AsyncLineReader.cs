/*
 * Turns bytes from a network stream into text lines without blocking. TryReadLine first pulls
 * whatever the stream already holds through ProcessStream, which hands each chunk to Feed. Feed
 * decodes the chunk, queues every finished line and keeps the unfinished tail for the next call.
 * Bytes can also be pushed into Feed directly, and both paths share the same queue and partial
 * line.
 */
using System.Net.Sockets;
using System.Text;
using System.Collections.Generic;

namespace Seltalia.Client
{
    public class AsyncLineReader
    {
        private readonly NetworkStream stream;
        private readonly Encoding encoding;
        /// <summary>
        /// Kept as a field because a Decoder keeps state between calls, so a multibyte character
        /// cut across two chunks is completed on the next Feed.
        /// </summary>
        private readonly Decoder decoder;
        private readonly byte[] readBuffer = new byte[1024];
        private readonly StringBuilder currentLine = new StringBuilder();
        private readonly Queue<string> lines = new Queue<string>();

        public AsyncLineReader(NetworkStream stream, Encoding encoding)
        {
            this.stream = stream;
            this.encoding = encoding;
            this.decoder = encoding != null ? encoding.GetDecoder() : null;
        }

        public bool TryReadLine(out string result)
        {
            ProcessStream();

            if (lines.Count > 0)
            {
                result = lines.Dequeue();
                return true;
            }

            result = null;
            return false;
        }

        /// <summary>
        /// This function can be used by actuall applciations to feed incoming data into this reader. This is helpful if you want
        /// to combine async and sync io into one socket/stream.
        /// </summary>
        public void Feed(byte[] data, int offset, int length)
        {
            // Lines end at '\n' only, so a carriage return before it stays in the line text.
            char[] mem = new char[decoder.GetCharCount(data, offset, length)];
            decoder.GetChars(data, offset, length, mem, 0);
            int lineReadOffset = 0;
            for (int i = 0; i < mem.Length; ++i)
            {
                if (mem[i] == '\n')
                {
                    // Example: feeding "ab\ncd" queues "ab" and leaves "cd" waiting here until a
                    // later newline completes it.
                    currentLine.Append(mem, lineReadOffset, i - lineReadOffset);
                    lines.Enqueue(currentLine.ToString());
                    currentLine.Length = 0;

                    lineReadOffset = i + 1;
                }
            }

            if (lineReadOffset < mem.Length)
                currentLine.Append(mem, lineReadOffset, mem.Length - lineReadOffset);
        }

        private void ProcessStream()
        {
            // Reads only while DataAvailable is true, so this never waits on the socket; each pass
            // takes at most 1024 bytes.
            while (stream.DataAvailable)
            {
                int read = stream.Read(readBuffer, 0, readBuffer.Length);
                Feed(readBuffer, 0, read);
            }
        }
    }
}
