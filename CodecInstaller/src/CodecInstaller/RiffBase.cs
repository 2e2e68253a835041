/*
 * Builds a tree of RIFF chunks from a stream. RiffFile checks the RIFF header and reads top-level
 * elements, RiffList reads a LIST header and, within a limit, its children, and RiffChunk records
 * an element's id, size and offset and seeks past its data. Every constructor leaves the stream
 * after the element it read, so the parent's reading loop can continue with the next id. A zero
 * byte where an id would begin is skipped, which passes over the pad byte that RIFF adds after
 * odd-sized data.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace CodecInstaller
{
    public class RiffChunk
    {
        private string type;
        private int size;
        private long streamPosition;

        /// <summary>
        /// Lets subclasses fill Type, Size and StreamPosition themselves.
        /// </summary>
        protected RiffChunk()
        {
        }

        public RiffChunk(Stream stream, string type)
        {
            byte[] buffer = new byte[4];

            // With no type given, the id is read here; otherwise the caller has already consumed
            // the 4 id bytes, so the offset is moved back to where the id began.
            if (type == null)
            {
                this.StreamPosition = stream.Position;
                stream.Read(buffer, 0, 4);
                this.Type = System.Text.Encoding.ASCII.GetString(buffer);
            }
            else
            {
                this.StreamPosition = stream.Position - 4;
                this.Type = type;
            }

            stream.Read(buffer, 0, 4);
            this.Size = BitConverter.ToInt32(buffer, 0);

            // Skips the data, leaving the stream at the next element or at its pad byte.
            stream.Seek(size, SeekOrigin.Current);
        }


        public string Type
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return this.type; }
            [System.Diagnostics.DebuggerStepThrough]
            set { this.type = value; }
        }

        public int Size
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return this.size; }
            [System.Diagnostics.DebuggerStepThrough]
            set { this.size = value; }
        }

        public long StreamPosition
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return this.streamPosition; }
            [System.Diagnostics.DebuggerStepThrough]
            set { this.streamPosition = value; }
        }

        public override string ToString()
        {
            return type + " " + size;
        }
    }


    public class RiffList : RiffChunk
    {
        private List<RiffChunk> chunks;

        protected RiffList()
            : base()
        {
            this.chunks = new List<RiffChunk>();
        }

        /// <summary>
        /// maxContentsToParse limits how many plain chunks this list records; nested lists get the
        /// same limit anew, and 0 or less skips the contents entirely.
        /// </summary>
        public RiffList(Stream stream, string type, int maxContentsToParse)
            : this()
        {
            byte[] buffer = new byte[4];

            if (type == null)
            {
                // For a list, StreamPosition is the offset of the size field, both when the id is
                // read here and when the caller has already read it.
                this.StreamPosition = stream.Position + 4;
                // chunk id 
                stream.Read(buffer, 0, 4);
                Utils.Check(buffer, new char[] { 'L', 'I', 'S', 'T' });
            }
            else
                this.StreamPosition = stream.Position;
            // chunk size 
            stream.Read(buffer, 0, 4);
            this.Size = BitConverter.ToInt32(buffer, 0);
            // chunk type 
            stream.Read(buffer, 0, 4);
            this.Type = System.Text.Encoding.ASCII.GetString(buffer);


            if (maxContentsToParse > 0)
            {
                int maxContentsCounter = maxContentsToParse;
                do
                {
                    int n = stream.ReadByte();
                    if (n == -1)
                        throw new EndOfStreamException();
                    if (n == 0)
                        continue;

                    buffer[0] = (byte)n;
                    stream.Read(buffer, 1, 3);
                    string subtype = System.Text.Encoding.ASCII.GetString(buffer);
                    // We don't really need a special sub-class for LIST chunks because 
                    // we don't need to handle any header data in those chunks. 
                    if (subtype == "LIST")
                        Chunks.Add(new RiffList(stream, subtype, maxContentsToParse));

                    else if (maxContentsCounter-- > 0)
                    {
                        Chunks.Add(new RiffChunk(stream, subtype));
                    }
                    else
                    {
                        // Limit reached: the list's data ends Size bytes after its 4-byte size
                        // field, so the stream jumps there and the remaining children are not
                        // recorded.
                        stream.Seek(this.StreamPosition + this.Size + 4, SeekOrigin.Begin);
                        return;
                    }

                }
                while (stream.Position < this.Size + this.StreamPosition);
            }
            else
            {
                // The size includes the 4-byte type already read, so Size - 4 bytes of children
                // remain; e.g. Size 100 skips 96.
                stream.Seek(this.Size - 4, SeekOrigin.Current);
            }
        }


        public List<RiffChunk> Chunks
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return this.chunks; }
        }
    }

    public class RiffFile : RiffList
    {

        /// <summary>
        /// Uses the parameterless base constructor, so the chunk list exists but StreamPosition
        /// stays 0, and the loop bound becomes Size bytes from the start of the stream. The header
        /// checks run before the try block, so a non-RIFF stream throws InvalidFormatException to
        /// the caller.
        /// </summary>
        public RiffFile(Stream stream, int maxContentsToParse)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            byte[] buffer = new byte[4];

            stream.Read(buffer, 0, 4);
            Utils.Check(buffer, new char[] { 'R', 'I', 'F', 'F' });
            stream.Read(buffer, 0, 4);
            this.Size = BitConverter.ToInt32(buffer, 0);

            stream.Read(buffer, 0, 4);
            this.Type = System.Text.Encoding.ASCII.GetString(buffer);

            try
            {
                do
                {
                    int n = stream.ReadByte();
                    if (n == -1)
                        throw new EndOfStreamException();
                    if (n == 0)
                        continue;

                    buffer[0] = (byte)n;
                    stream.Read(buffer, 1, 3);
                    string subtype = System.Text.Encoding.ASCII.GetString(buffer);

                    switch (subtype)
                    {
                        //LIST
                        case "LIST":
                            Chunks.Add(new RiffList(stream, subtype, maxContentsToParse));

                            break;
                        default:
                            Chunks.Add(new RiffChunk(stream, subtype));
                            break;
                    }
                }
                while (stream.Position < this.Size + this.StreamPosition);
            }
            catch
            {
                // Any error while reading elements, including running out of stream, shows this
                // message and keeps the chunks read so far; the constructor still completes.
                MessageBox.Show("Video corrupted");
            }
        }

    }
}
