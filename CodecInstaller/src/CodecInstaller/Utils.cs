/*
 * Compares four-character codes and other signatures byte by byte, either throwing
 * InvalidFormatException or returning false at the first mismatch.
 */
using System.Reflection;

[assembly: AssemblyVersion("2.10.4.0")]

namespace CodecInstaller
{
    public static class Utils
    {
        public static void Check(byte[] data, params byte[] expected)
        {
            // Walks data.Length bytes, so expected must be at least that long, or an
            // IndexOutOfRangeException is raised.
            for (int i = 0; i < data.Length; i++)
                if (data[i] != expected[i])
                    throw new InvalidFormatException();
        }

        public static void Check(byte[] data, params char[] expected)
        {
            // Each byte is compared with the char's numeric code, so only codes up to 255 can
            // match.
            for (int i = 0; i < data.Length; i++)
                if (data[i] != expected[i])
                    throw new InvalidFormatException();
        }

        public static bool checkNoException(byte[] data, params char[] expected)
        {
            for (int i = 0; i < data.Length; i++)
                if (data[i] != expected[i])
                    return false;

            return true;
        }

        public static bool checkNoException(byte[] data, int dataOffset, byte[] expected)
        {
            // Here the length of expected drives the loop, and data is read starting at
            // dataOffset.
            for (int i = 0; i < expected.Length; i++)
                if (data[i + dataOffset] != expected[i])
                    return false;

            return true;
        }
    }

    /// <summary>
    /// Raised by the Check overloads when a signature does not match.
    /// </summary>
    public class InvalidFormatException : System.Exception
    {
        public InvalidFormatException()
            : base()
        {
        }
    }
}
