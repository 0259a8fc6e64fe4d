/*
 * Checks for and creates directories, passing paths straight to System.IO without rewriting
 * separators.
 */
using System.IO;

namespace Owlboy
{
    public static class ResDirExt
    {
        public static bool Exists(string path)
        {
            return Directory.Exists(path);
        }

        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }
    }
}
