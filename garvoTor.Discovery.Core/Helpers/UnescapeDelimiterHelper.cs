/*
 * Replaces the escaped sequences \t, \n and \r with the real tab, newline and carriage return
 * characters.
 */
namespace garvoTor.Discovery.Core.Helpers;

public static class UnescapeDelimiterHelper
{
    public static string UnescapeDelimiter(string delimiter)
    {
        return delimiter.Replace("\\t", "\t").Replace("\\n", "\n").Replace("\\r", "\r");
    }
}
