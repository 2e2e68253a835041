/*
 * Reads an AVI file's RIFF header and main header to learn the total frame count, then parses the
 * top-level chunks with RiffFile to find the idx1 index and walks its 16-byte entries. Entries
 * whose chunk id marks a video stream are mapped in order to frame slots. A slot is true when its
 * entry carries the keyframe flag and a nonzero size. A header signature mismatch from Utils.Check
 * becomes a null result, and so does a file with no idx1 chunk.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace CodecInstaller
{
    public class AviFrameDetector
    {
        const int AVIIF_LIST = 0x1;
        /// <summary>
        /// Bit tested in each idx1 entry's flags to mark a keyframe.
        /// </summary>
        const int AVIIF_KEYFRAME = 0x00000010;
        const int AVIIF_NO_TIME = 0x00000100;
        
        /// <summary>
        /// Filled by reinterpreting raw file bytes, so the field order must match the avih chunk on
        /// disk, starting with its fourcc and size fields; 14 ints make 56 bytes.
        /// </summary>
        struct AVIMAINHEADER
        {
            public int fcc;
            public int cb;

            public int dwMicroSecPerFrame; // frame rate (in microseconds) 
            public int dwMaxBytesPerSec; // approx. maximum data rate of file 
            public int dwPaddingGranularity; // pad to multiples of this size 
            public int dwFlags; // the ever-present flags 
            public int dwTotalFrames; // # frames in file 
            public int dwInitialFrames; // early frames of interleaved file 
            public int dwStreams; // number of streams (video, audio) 
            public int dwSuggestedBufferSize; // size to make buffer 
            public int dwWidth; // dimensions of main movie rect 
            public int dwHeight; 
            public int dwReserved; 
        }

        /// <summary>
        /// One 16-byte idx1 entry, read from file bytes in this same field order.
        /// </summary>
        struct OLDINDEX
        {
            public int dwChunkId;
            public int dwFlags;
            public int dwOffset;
            public int dwSize;
        };

        /// <summary>
        /// Pins the buffer and copies the struct out of its first bytes; the buffer must hold at
        /// least the struct's size, which the caller sizes with Marshal.SizeOf.
        /// </summary>
        static unsafe AVIMAINHEADER ParseAVIMAINHEADER(byte[] buffer)
        {
            fixed (byte* ptr = &buffer[0])
            {
                return *(AVIMAINHEADER*)ptr;
            }
        }
        static private unsafe OLDINDEX ParseOLDINDEX(byte[] buffer)
        {
            fixed (byte* ptr = &buffer[0])
            {
                return *(OLDINDEX*)ptr;
            }
        }


        public static bool[] DetectKeyFrames(string file)
        {
            bool[] keyframes = null;

            try
            {
                using (FileStream stream = File.OpenRead(file))
                {
                    byte[] buffer = new byte[4];
                    int bytesRead;


                    bytesRead = stream.Read(buffer, 0, 4);
                    Utils.Check(buffer, new char[] { 'R', 'I', 'F', 'F' });

                    bytesRead = stream.Read(buffer, 0, 4);
                    int fileSize = BitConverter.ToInt32(buffer, 0);

                    bytesRead = stream.Read(buffer, 0, 4);
                    Utils.Check(buffer, new char[] { 'A', 'V', 'I', ' ' });

                    bytesRead = stream.Read(buffer, 0, 4);
                    Utils.Check(buffer, new char[] { 'L', 'I', 'S', 'T' }); // hdrl is a LIST

                    // Read main avi header
                    bytesRead = stream.Read(buffer, 0, 4);
                    // The read above consumed the hdrl list size, which is not kept; this read
                    // takes the list type.
                    bytesRead = stream.Read(buffer, 0, 4);
                    Utils.Check(buffer, new char[] { 'h', 'd', 'r', 'l' }); // we're reading the hdrl list
                    
                    bytesRead = stream.Read(buffer, 0, 4);
                    Utils.Check(buffer, new char[] { 'a', 'v', 'i', 'h' });
                    
                    // Steps back over the 'avih' id just checked, so the struct read starts at its
                    // fcc field and the layout lines up.
                    stream.Position = stream.Position - 4;
                    buffer = new byte[Marshal.SizeOf(typeof(AVIMAINHEADER))];
                    bytesRead = stream.Read(buffer, 0, buffer.Length);
                    AVIMAINHEADER avihdr = ParseAVIMAINHEADER(buffer);

                    avihdr.ToString();

                    int frames = avihdr.dwTotalFrames;
                    if (frames < 0)
                        throw new InvalidFormatException();

                    // Rewinds because RiffFile rereads from the RIFF header; with a limit of 0 it
                    // skips list contents, so idx1 is only looked for among top-level chunks.
                    stream.Position = 0;
                    RiffFile riff = new RiffFile(stream, 0);
                    RiffChunk idx1 = riff.Chunks.Find(delegate(RiffChunk chunk) { return chunk.Type == "idx1"; });
                    
                    if (idx1 == null) return null;

                    // A chunk's StreamPosition is the offset of its id, so adding 8 skips id and
                    // size and lands on the first entry.
                    stream.Position = idx1.StreamPosition + 8;

                    int entrySize = Marshal.SizeOf(typeof(OLDINDEX));
                    // Caps the index size at what is left in the stream and counts whole entries;
                    // e.g. an idx1 size of 160 gives 10 entries, so a header claiming 12 frames is
                    // cut to 10.
                    long indexBytes = Math.Min(Math.Max(idx1.Size, 0), Math.Max(stream.Length - stream.Position, 0));
                    long indexEntries = indexBytes / entrySize;
                    if (frames > indexEntries)
                        frames = (int)indexEntries;
                    
                    buffer = new byte[4];
                    keyframes = new bool[frames];

                    int index = 0;
                    
                    buffer = new byte[Marshal.SizeOf(typeof(OLDINDEX))];
                    for (int i = 0; i < frames; i++)
                    {
                        bytesRead = stream.Read(buffer, 0, buffer.Length);
                        // A short read ends the scan early, and the remaining slots stay false.
                        if (bytesRead < buffer.Length)
                            break;
                        OLDINDEX idx = ParseOLDINDEX(buffer);
                        // only the video chunks (##db, ##dc) are frames: skip the audio and other streams' ones
                        if ((idx.dwChunkId >> 16 & 0xFF) != 'd') { i--; continue; }
                        // Zero-length entries stay false even when the keyframe flag is set.
                        bool keyframe = ((idx.dwFlags & AVIIF_KEYFRAME) > 0) && idx.dwSize > 0;

                        if (keyframe)
                        {
                            keyframes[i] = true;
                            index++;
                        }
                    }

                }
            }
            catch (InvalidFormatException ifex)
            {
                // Only a signature mismatch is turned into null here; other exceptions reach the
                // caller.
                return null;
            }

            return keyframes;
        }


    }
}
