/*
 * Returns a file's full path, or null instead of throwing when info is null.
 */
using System.IO;

public static class FileInfoExtensions
{
    public static string GetFullNameSafe(this FileInfo info)
    {
        return info?.FullName;
    }
}
