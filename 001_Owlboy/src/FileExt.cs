/*
 * Wraps System.IO file calls so each first rewrites backslashes in the path to forward slashes.
 * This lets paths written with Windows separators also resolve where '/' is the separator. Most
 * helpers are string extension methods, so calls read as path.ReadAllText(). OpenDocument passes
 * its path on unchanged and hands it to the platform's document opener.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using SDL2;

namespace Owlboy
{
    public static class FileExt
    {
        public static bool Exists(string path)
        {
            return File.Exists(Safe(path));
        }

        public static FileStream MakeFileStream(this string path, FileMode mode, FileAccess access)
        {
            return new FileStream(Safe(path), mode, access);
        }

        public static Stream OpenRead(this string path)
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

        public static void WriteAllLines(this string path, IEnumerable<string> lines)
        {
            File.WriteAllLines(Safe(path), lines);
        }

        /// <summary>
        /// Opens a document in the desktop's program for it. Mono's shell start opens none on
        /// Linux: the desktop's opener does.
        /// </summary>
        public static void OpenDocument(string path)
        {
            // SDL reports the platform name, and on any platform other than "Linux" the path goes
            // straight to Process.Start.
            if (SDL.SDL_GetPlatform().Equals("Linux")) Process.Start("xdg-open", path);
            else Process.Start(path);
        }

        static string Safe(string path)
        {
            // For example, "maps\\a.ini" becomes "maps/a.ini". Windows accepts forward slashes, so
            // the rewritten path still opens there.
            return path.Replace('\\', '/');
        }
    }
}
