/*
 * Turns a byte array into a marshalled struct T: it copies the first size bytes into temporary
 * unmanaged memory, reads T from it, then frees it.
 */
using System.Runtime.InteropServices;

namespace UDPRaceResultScraper.Parsing
{
    public static class ByteToStructParser
    {
        public static T Parse<T>(byte[] bytes, int size)
        {
            nint bufferptr = Marshal.AllocHGlobal(size);
            Marshal.Copy(bytes, 0, bufferptr, size);
            T returnValue = (T) Marshal.PtrToStructure(bufferptr, typeof(T));
            Marshal.FreeHGlobal(bufferptr);
            
            return returnValue;
        }
    }
}
