/*
 * Offers file helpers that rewrite backslashes in the path to forward slashes before calling
 * System.IO. It mirrors the file extension helpers but has no line writing or document opening,
 * and OpenRead returns a FileStream.
 */
using System.IO;

namespace Owlboy
{
    public static class ResExt
    {
        public static bool Exists(string path)
        {
            return File.Exists(Safe(path));
        }

        /// <summary>
        /// Checks the path exactly as given, while Exists checks the rewritten form. A path
        /// containing backslashes can give different answers from the two.
        /// </summary>
        public static bool RealExists(string path)
        {
            return File.Exists(path);
        }

        public static FileStream MakeFileStream(this string path, FileMode mode, FileAccess access)
        {
            return new FileStream(Safe(path), mode, access);
        }

        public static FileStream OpenRead(this string path)
        {
            return File.OpenRead(Safe(path));
        }

        public static byte[] ReadAllBytes(this string path)
        {
            return File.ReadAllBytes(Safe(path));
        }

        public static string ReadAllText(this string path)
        {
            return File.ReadAllText(Safe(path));
        }

        public static string[] ReadAllLines(this string path)
        {
            return File.ReadAllLines(Safe(path));
        }

        public static void WriteAllText(this string path, string text)
        {
            File.WriteAllText(Safe(path), text);
        }

        static string Safe(string path)
        {
            // For example, "a\\b.dat" becomes "a/b.dat", and forward slashes are left as they are.
            return path.Replace('\\', '/');
        }
    }
}
