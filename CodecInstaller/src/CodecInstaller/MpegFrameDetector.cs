/*
 * Scans an MPEG video file for picture start codes (00 00 01 followed by a marker byte, 0 for
 * pictures) and reads each picture's coding type to build a list of keyframe flags, reporting each
 * one through an optional callback. Three search routines reach the same position by different
 * means: boolean flags, an automaton of delegates, and a match counter. Each leaves the stream
 * just after the marker byte when a code is found, or at the end of the stream when none is.
 * DetectKeyFrames uses only GotoNextMpegMarker.
 */
using System.Collections.Generic;
using System.IO;

namespace CodecInstaller
{
    public class MpegFrameDetector
    {
        /// <summary>
        /// One automaton state: consumes a byte and sets the next state.
        /// </summary>
        private delegate void State(byte b);

        public static bool[] DetectKeyFrames(string file, FrameDetected callback)
        {
            List<bool> keyframes = new List<bool>();
            FileStream stream = null;

            try
            {
                stream = File.OpenRead(file);
                byte[] headerBuffer = new byte[2];

                // When no further start code exists, the search reads to the end, the two-byte
                // read comes up short and the loop stops.
                while (stream.Position < stream.Length)
                {
                    GotoNextMpegMarker(stream, 0);
                    if (stream.Read(headerBuffer, 0, 2) < 2) break;    // no more pictures
                    // Bits 5-3 of the second byte after the start code hold the picture coding
                    // type, where 1 is an intra picture; e.g. 0x0F & 0x38 = 0x08, which shifts to
                    // 1, a keyframe.
                    bool isKeyframe = ((headerBuffer[1] & 0x38) >> 3) == 1;
                    keyframes.Add(isKeyframe);
                    if (callback != null) callback(isKeyframe);
                }
            }
            catch { return null; }    // detection failed, as AviFrameDetector's null
            finally
            {
                // Runs on both the normal path and the null-returning path.
                if (stream != null) stream.Close();
            }

            return keyframes.ToArray();
        }

        /// <summary>
        /// Searches for the next Picture Start Code in the MpegStream, stopping when it finds one.
        /// </summary>
        /// <remarks>In the FFMpeg video a keyframe (intra frame) has the bits 3-5 of the second byte
        /// after the 4-byte marker equal to 1</remarks>
        public static void GotoNextMpegMarker(Stream stream, byte markerByte)
        {
            byte[] searchBuffer = new byte[100];
            // mayBe means one zero seen, mayBe2 two or more zeros, and lastByteMatch that 00 00 01
            // was seen; these persist across buffer refills, so a code split between two 100-byte
            // reads is still found.
            bool mayBe = false;
            bool mayBe2 = false;
            bool lastByteMatch = false;
            bool markerFound = false;

            int searchBufferLength, i;
            
            do
            {
                searchBufferLength = stream.Read(searchBuffer, 0, searchBuffer.Length);
                
                for (i = 0; i < searchBufferLength; i++)
                {
                    if (lastByteMatch)
                    {
                        if (searchBuffer[i] == markerByte)
                        {
                            markerFound = true;
                            break;
                        }
                        else if (searchBuffer[i] == 0)
                        {
                            // A zero after 00 00 01 can begin a new code, so mayBe stays set as
                            // one zero seen.
                            mayBe2 = lastByteMatch = false;
                        }
                        else
                        {
                            mayBe = mayBe2 = lastByteMatch = false;
                        }
                    }
                    else if (mayBe2)
                    {
                        // Within a run of zeros, further zeros keep the state, and a 1 completes
                        // the three-byte prefix.
                        if (searchBuffer[i] == 1)
                        {
                            lastByteMatch = true;
                        }
                        else if (searchBuffer[i] != 0)
                        {
                            mayBe = mayBe2 = false;
                        }

                    }
                    else if (searchBuffer[i] == 0)
                    {
                        if (mayBe)
                            mayBe2 = true;
                        else
                            mayBe = true;
                    }
                    else
                        mayBe = false;
                }
            }
            while (!markerFound && searchBufferLength > 0);

            if (markerFound)
            {
                // The read ran past the marker, and i is its index; stepping back by the bytes
                // after it leaves the stream just past the marker, e.g. a marker at index 40 of
                // 100 read bytes steps back 59.
                stream.Position = stream.Position - (searchBufferLength - i - 1);
            }

        }

        public static void GotoNextMpegMarkerAutomata(Stream stream, byte markerByte)
        {
            State nextState = null;

            // Declared before it is assigned so the delegates can refer to the array they belong
            // to.
            State[] states = null;
            // State 0 waits for a zero, 1 has one zero, 2 has two or more, and 3 has 00 00 01; a
            // null next state means the marker was matched.
            states = new State[4] { 
                delegate (byte b) {
                    if (b == 0) nextState = states[1];
                },
                delegate (byte b) {
                    if (b == 0) nextState = states[2];
                    else nextState = states[0];
                },
                delegate (byte b) {
                    if (b == 1) nextState = states[3];
                    else if (b == 0) nextState = states[2];
                    else nextState = states[0];
                },
                delegate (byte b) {
                    if (b == markerByte) nextState = null;
                    else if (b == 0) nextState = states[1];
                    else nextState = states[0];
                }
            };

            byte[] searchBuffer = new byte[100];

            nextState = states[0];

            int read, c;
            do
            {
                read = stream.Read(searchBuffer, 0, searchBuffer.Length);

                for (c = 0; c < read && nextState != null; c++) nextState(searchBuffer[c]);

            } while (nextState != null && read > 0);

            // The for loop's c++ runs once after the matching byte, so c is one past the marker
            // and read - c bytes are given back.
            if (nextState == null) stream.Position = stream.Position - (read - c);
        }

        public static void GotoNextMpegMarker0(Stream stream, byte markerByte)
        {
            byte[] searchBuffer = new byte[100];
            // matchIndex counts how many bytes of this pattern have been matched so far.
            byte[] searchString = new byte[4] { 0x00, 0x00, 0x01, markerByte };
            int matchIndex = 0;

            int read = 0;
            int searchBufferLength, i;

            do
            {
                searchBufferLength = stream.Read(searchBuffer, 0, searchBuffer.Length);
                read += searchBufferLength;
                for (i = 0; i < searchBufferLength; i++)
                {
                    // Only with two zeros matched can an extra zero fall to the middle branch,
                    // which keeps the count so a longer run of zeros still leads into 01.
                    if (searchBuffer[i] == searchString[matchIndex])
                    {
                        if (++matchIndex == 4)
                        {
                            break;
                        }
                    }
                    else if (matchIndex <= 2 && searchBuffer[i] == 0)
                    {
                        //continue
                    }
                    else
                    {
                        // a zero can start the next start code
                        matchIndex = searchBuffer[i] == 0 ? 1 : 0;
                    }
                }
            } while (matchIndex < 4 && searchBufferLength > 0);


            if (matchIndex == 4)
            {
                // Steps back exactly as GotoNextMpegMarker does, to just past the marker.
                stream.Position = stream.Position - (searchBufferLength - i - 1);
            }

        }

    }
}
