using System;
using System.IO;

namespace Seltalia.Shared
{
    /// <summary>
    /// Hands out slices of large backing arrays, so received network data needs no array of its
    /// own per message. A dynamic storage carves slices one after another from a block and starts
    /// a new block when one is full; blocks are freed by the GC once no slice refers to them.
    /// </summary>
    public class SharedArray<T>
    {
        private readonly object sync = new object();
        private readonly int blockSize;
        private readonly bool dynamic;
        private T[] block;
        private int used;

        /// <summary>Storage over the given array (one block, no growth).</summary>
        public SharedArray(T[] array)
        {
            block = array;
            blockSize = array.Length;
        }

        private SharedArray(int blockSize)
        {
            this.blockSize = blockSize;
            this.dynamic = true;
            block = new T[blockSize];
        }

        /// <summary>Growing storage with blocks of blockSize elements (larger requests get their own block).</summary>
        public static SharedArray<T> CreateDynamic(int blockSize, bool executable)
        {
            return new SharedArray<T>(blockSize);
        }

        public Slice Get(int length)
        {
            lock (sync)
            {
                if (used + length > block.Length)
                {
                    if (!dynamic)
                        throw new InvalidOperationException("SharedArray is full");
                    block = new T[Math.Max(blockSize, length)];
                    used = 0;
                }
                var slice = new Slice(block, used, length);
                used += length;
                return slice;
            }
        }

        /// <summary>A range of a backing array; Null when unset.</summary>
        public struct Slice : IDisposable
        {
            private readonly T[] array;
            private readonly int offset;
            private readonly int length;

            internal Slice(T[] array, int offset, int length)
            {
                this.array = array;
                this.offset = offset;
                this.length = length;
            }

            public static Slice Null
            {
                get { return default(Slice); }
            }

            public bool NotNull
            {
                get { return array != null; }
            }

            public int Length
            {
                get { return length; }
            }

            public T this[int index]
            {
                get { return array[offset + index]; }
                set { array[offset + index] = value; }
            }

            public void GetBackingArray(out T[] backingArray, out int backingOffset)
            {
                backingArray = array;
                backingOffset = offset;
            }

            /// <summary>Nothing to return: the block is freed when no slice refers to it.</summary>
            public void Dispose()
            {
            }
        }
    }

    /// <summary>Reads a byte slice as a stream.</summary>
    public class SharedArrayStream : MemoryStream
    {
        public SharedArrayStream(SharedArray<byte>.Slice slice) : base(GetArray(slice), GetOffset(slice), slice.Length, false)
        {
        }

        private static byte[] GetArray(SharedArray<byte>.Slice slice)
        {
            byte[] array;
            int offset;
            slice.GetBackingArray(out array, out offset);
            return array;
        }

        private static int GetOffset(SharedArray<byte>.Slice slice)
        {
            byte[] array;
            int offset;
            slice.GetBackingArray(out array, out offset);
            return offset;
        }
    }
}
