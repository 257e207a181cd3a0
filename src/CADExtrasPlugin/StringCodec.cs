/*
 * Static string helpers. DecodeBase64 is the one the plugin calls for its menu labels and
 * messages: it Base64-decodes the argument and reads the bytes as UTF-16 little-endian text, so
 * input that is not valid Base64 throws FormatException.
 */
using System;
using System.Text;
using CADExtras;

internal class StringCodec
{
    private static bool flagEnabled = false;
    private static bool flagFirst = false;
    private static bool flagSecond = false;
    private static bool flagThird = false;
    internal static void CheckPoint(bool enable)
    {
    }
    internal static string InvertChars(string d)
    {
        string ret = "";
        for (int aCH = 0; aCH < d.Length; aCH++)
        {
            // Casting to byte keeps only the low 8 bits of each char, so any character above 255
            // loses its high byte before the subtraction.
            ret += ((char)(255 - (byte)d[aCH]));
        }
        return ret;
    }
    internal static string DecodeBase64(string d)
    {
        byte[] bytes = Convert.FromBase64String(d);
        string enc = Encoding.Unicode.GetString(bytes, 0, bytes.Length);
        return enc;
    }
    internal static int GetStatus()
    {
        return 0;
    }
    internal static Object GetVersionInfo()
    {
        return null;
    }
    internal static void Check()
    {
    }
}
