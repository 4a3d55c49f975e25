/*
 * Wraps two shlwapi functions that format byte counts and millisecond intervals into text in
 * buffers the caller supplies.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace BITS
{
    static class Shell
    {
        [DllImport("shlwapi.dll", EntryPoint = "StrFormatByteSizeW", CharSet = CharSet.Unicode)]
        extern static nint FormatByteSize(long qdw, StringBuilder pszBuf, uint uiBufSize);

        /// <summary>
        /// Ignores the native return value and returns the buffer's text, so one buffer can be
        /// reused across calls.
        /// </summary>
        public static string StrFormatByteSizeW(long qdw, StringBuilder pszBuf, uint uiBufSize)
        { FormatByteSize(qdw, pszBuf, uiBufSize); return pszBuf.ToString(); }


        [DllImport("shlwapi.dll", EntryPoint = "StrFromTimeInterval")]
        extern public static int StrFromTimeInterval(StringBuilder pszOut, uint cchMax, uint dwTimeMS, int digits);
    }
}
