/*
 * Reads a content project file line by line and pulls the quoted Include paths out of lines that
 * match each method's filter: source files, event levels or PNG textures. GetAllImages instead
 * walks the Data\Textures folder on disk and rewrites each PNG into the same lowercase
 * content\textures\ form that GetTexturePaths returns, so the texture pack code can merge and
 * compare the two lists by plain string equality. The project-based event and texture methods
 * share the relative project path field, which they re-root under an Owlboy folder when one is
 * given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Owlboy
{
    public static class ContentProjectParser
    {
        /// <summary>
        /// Relative to the working directory; when an Owlboy folder is passed it is appended after
        /// bin\Debug, so the two .. segments climb back out and the file resolves directly inside
        /// that folder.
        /// </summary>
        private static string contentProjPath = @"..\..\OwlboyGame_XNA_4Content.contentproj";

        public static List<string> GetSourcePaths(string contentProjPath)
        {
            var lines = FileExt.ReadAllLines(contentProjPath);
            var list = new List<string>();

            foreach(string l in lines)
            {
                var lower = l.ToLowerInvariant();
                if (lower.Contains("include=\""))
                {
                    // Filtering runs on the lowercase copy, but the path is cut from the original
                    // line, so the returned source paths keep their case.
                    if (lower.Contains(".cs") && !lower.Contains(".cs.orig") && !lower.Contains(".csproj"))
                    {
                        // Takes the text between the first and second double quote, so the Include
                        // attribute must be the first quoted value on the line.
                        var idx = l.IndexOf('\"') + 1;
                        var idx2 = l.IndexOf('\"', idx);
                        var str = l.Substring(idx, idx2 - idx);
                        list.Add(str);
                    }
                }
            }

            return list;
        }

        public static List<string> GetEventPaths(string owlboyPath, bool demo)
        {
            var path = contentProjPath;
            if(owlboyPath != null)
            {
                path = Path.Combine(owlboyPath, "bin", "Debug", contentProjPath);
            }

            var lines = FileExt.ReadAllLines(path);
            var list  = new List<string>();
            foreach (var l in lines)
            {

                var str = l.ToLowerInvariant();
                if (str.Contains("include=\""))
                {
                    if (str.Contains(".lvl") && str.Contains(@"content\events\"))
                    {
                        // The path is cut from the lowercased line, so everything after the
                        // Data\Events\ prefix is lowercase; EventPack lookups ignore case, so
                        // these names still match.
                        str = str.Replace(@"content\events\", @"Data\Events\");
                        var idx = str.IndexOf('\"') + 1;
                        var idx2 = str.IndexOf('\"', idx);
                        var fileName = str.Substring(idx, idx2 - idx);
                        list.Add(fileName);
                    }

                }
            }

            if (demo)
                list.Add(@"Data\Events\gdc\starttrailer.lvl");

            return list;
        }

        public static List<string> GetAllImages(string basePath = null)
        {
            // The trailing separator on the texture folder makes the remainder left after
            // stripping it below a relative path with no leading separator.
            if(basePath != null)
                basePath = Path.Combine(basePath, "Data", $"Textures{Path.DirectorySeparatorChar}");
            else
                basePath = Path.Combine("Data", $"Textures{Path.DirectorySeparatorChar}");

            var fullPath = new DirectoryInfo(basePath).FullName;
            FileInfo[] pngs = new DirectoryInfo(basePath).GetFiles("*.png", SearchOption.AllDirectories);
            List<string> texturePaths = new List<string>();

            foreach (FileInfo info in pngs)
            {
                string lower = info.FullName.ToLowerInvariant();
                // Example: with base C:\Game\Data\Textures\ a file C:\Game\Data\Textures\Sub\A.png
                // becomes sub\a.png and is added as content\textures\sub\a.png.
                var pathOnly = lower.Replace(fullPath.ToLowerInvariant(), "");
                texturePaths.Add($"content\\textures\\{pathOnly}");
            }

            return texturePaths;
        }

        public static List<string> GetTexturePaths(string owlboyPath = null)
        {
            var path = contentProjPath;
            if (owlboyPath != null)
            {
                path = Path.Combine(owlboyPath, "bin", "Debug", contentProjPath);
            }
            var fullPath = Path.GetFullPath(path);
            var lines = FileExt.ReadAllLines(path);

            List<string> texturePaths = new List<string>();
            foreach (string s in lines)
            {
                string lower = s.ToLowerInvariant();
                if (lower.Contains("include=\""))
                {
                    // Keeps the quoted Include value lowercased, with its content\textures\ prefix
                    // and .png extension, so it compares equal to the GetAllImages entry for the
                    // same file.
                    if (lower.Contains(".png") && lower.Contains(@"content\textures\"))
                    {
                        int pathStart = lower.IndexOf('\"') + 1;
                        int pathEnd = lower.IndexOf('\"', pathStart);
                        string item = lower.Substring(pathStart, pathEnd - pathStart);
                        texturePaths.Add(item);
                    }
                }
            }

            var dataPath = @"Data\Textures";

            if (owlboyPath != null)
                dataPath = Path.Combine(owlboyPath, @"Data\Textures");

            var fullOwlboyPath = new DirectoryInfo(dataPath).FullName;

            var di = new DirectoryInfo(dataPath);
            var pngs = di.GetFiles("*.png");

            List<string> dirStrings = lines.Select(str => str + "-").ToList();

            List<string> packThatList = new List<string>();
            
            foreach (var file in pngs)
            {
                var fullFileName = file.FullName;
                foreach (var str in dirStrings)
                {
                    if (fullFileName.Contains(str))
                    {
                        var replace = fullFileName.Replace(fullOwlboyPath, "");
                        packThatList.Add(fullFileName);
                    }
                }
            }

            return texturePaths;
        }
    }
}
