/*
 * Packs PNG textures into an LZ4-pickled body blob indexed by a header of names, offsets and pixel
 * sizes, and loads them back as GPU textures. Load reads the header into name lookups and keeps
 * the whole body in memory; LoadTexture then unpickles one slice and uploads its raw RGBA bytes,
 * or falls back to decoding the loose PNG. BuildTexturePack merges the disk and content-project
 * texture lists, optionally drops demo-excluded ones, and hands them to a writing step that runs
 * only when GameInfo.InContentProcessor is set. That step pickles each image in parallel, then
 * writes header, body and an md5 line per file in one shared sorted order so the offsets line up.
 */
using K4os.Compression.LZ4;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Owlboy
{
	public class TexturePack
	{
		/// <summary>
		/// Start and length locate the pickled pixels in the body; width and height size the
		/// texture they fill.
		/// </summary>
		struct TextureMetadata
		{
			public string path;
			public int start;
			public int width;
			public int height;
			public int length;
		}

		GraphicsDevice graphics;
		byte[] body;
		byte[] target;
		int decodedLength;
		int headerLength;
		static long time;
		static int loads;

		readonly Dictionary<string, TextureMetadata> textureLookup = new Dictionary<string, TextureMetadata>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, int> indexLookup = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		readonly List<string> textureNames = new List<string>();

		public TexturePack(GraphicsDevice graphics)
		{
			this.graphics = graphics;
		}

		/// <summary>
		/// Must run before any pack lookup; the constructor only stores the device.
		/// </summary>
		public void Load()
		{
			int bodyLength = 0;
            Stopwatch sw = Stopwatch.StartNew();
              byte[] headerBytes = FileExt.ReadAllBytes(@"Data\Textures\Pack-header.pak");
			using (MemoryStream input = new MemoryStream(headerBytes))
			using (BinaryReader binaryReader = new BinaryReader(input))
			{
				// Same header layout as the event pack, except each entry holds length, width,
				// height and start after its name, the order InternalBuildTexturePack writes them.
				headerLength = binaryReader.ReadInt32();
				bodyLength = binaryReader.ReadInt32();
				int entryCount = binaryReader.ReadInt32();
				for (int i = 0; i < entryCount; i++)
				{
					int nameLength = binaryReader.ReadInt32();
					byte[] bytes = binaryReader.ReadBytes(nameLength);
					int length = binaryReader.ReadInt32();
					int width = binaryReader.ReadInt32();
					int height = binaryReader.ReadInt32();
					int start = binaryReader.ReadInt32();
					TextureMetadata metadata = new TextureMetadata
					{
						path = Encoding.UTF8.GetString(bytes),
						start = start,
						width = width,
						height = height,
						length = length
					};
                    
					// Later duplicate names overwrite the lookups while textureNames keeps every
					// entry.
					textureLookup[metadata.path] = metadata;
					indexLookup[metadata.path] = textureNames.Count;
                    textureNames.Add(metadata.path);
				}

			}

			body = FileExt.ReadAllBytes(@"Data\Textures\Pack-body.pak");
			target = new byte[body.Length];
            sw.Stop();
            // Elapsed milliseconds for reading header and body are published as a debug string.
            GameInfo.DebugStrings["LoadTexturePacks"] = sw.ElapsedMilliseconds.ToString();

            sw.Restart();
           
            sw.Stop();
            GameInfo.DebugStrings["ComputeHashes"] = sw.ElapsedMilliseconds.ToString();
            
        }

        private static void VerifyChecksums(byte[] headerBytes, byte[] bodyBytes)
        {
            byte[] headerHash, bodyHash;
            using (var md5 = MD5.Create())
            {
                headerHash = md5.ComputeHash(headerBytes);
                bodyHash = md5.ComputeHash(bodyBytes);
            }

            //Read original checksums
            var lines = FileExt.ReadAllLines(@"Data\Textures\md5-checksums.txt");

            var origHeaderHass = lines[0];
            var origBodyHash = lines[1];

            var buffer = new StringBuilder();

            int headerIdx = headerHash.Length - 1;
            // Reads the stored hex backwards two characters at a time and compares each pair with
            // the hash byte at the same position from the end; a difference throws a
            // ChecksumMismatch load exception.
            for (int i = origHeaderHass.Length - 1; i >= 0; i -= 2)
            {
                var firstChar = origHeaderHass[i];
                var secondChar = origHeaderHass[i - 1];

                buffer.Append(secondChar);
                buffer.Append(firstChar);

                byte actOrigByte = byte.Parse(buffer.ToString(), System.Globalization.NumberStyles.HexNumber);
                var newGenByte = headerHash[headerIdx];

                if (actOrigByte != newGenByte)
                {
                    throw new TextureLoadException(TextureLoadException.Type.ChecksumMismatch);
                }

                headerIdx--;
                buffer.Clear();
            }

            headerIdx = bodyHash.Length - 1;
            for (int i = origBodyHash.Length - 1; i >= 0; i -= 2)
            {
                var firstChar = origBodyHash[i];
                var secondChar = origBodyHash[i - 1];

                buffer.Append(secondChar);
                buffer.Append(firstChar);

                byte actOrigByte = byte.Parse(buffer.ToString(), System.Globalization.NumberStyles.HexNumber);
                var newGenByte = bodyHash[headerIdx];

                if (actOrigByte != newGenByte)
                {
                    throw new TextureLoadException(TextureLoadException.Type.ChecksumMismatch);
                }

                headerIdx--;
                buffer.Clear();
            }
        }

        /// <summary>
        /// For callers that already hold offsets and sizes; the resulting texture has no name.
        /// </summary>
        public Texture2D LoadTexture(int start, int length, int width, int height)
		{
			TextureMetadata metadata = new TextureMetadata
			{
				start = start,
				width = width,
				height = height,
				length = length
            };
			return GetTexture(metadata);
        }

		public Texture2D LoadTexture(string texture)
		{
            // The Data\Textures\ prefix is stripped before slashes become backslashes, producing
            // the extension-less, case-insensitive key used in the header.
            if (texture.StartsWith("Data\\Textures\\"))
            {
                texture = texture.Replace("Data\\Textures\\", "");
            }

            texture = texture.Replace("//", "\\");
            texture = texture.Replace("/", "\\");

            // While the content processor runs the pack is bypassed and textures always come from
            // PNG files on disk.
            if (!GameInfo.InContentProcessor && textureLookup.TryGetValue(texture, out TextureMetadata value))
			{
				return GetTexture(value);
			}

			string path;
			// Outside the content processor the file is relative to the working directory; inside
			// it, three levels up and into Owlboy\Data\Textures.
			if(! GameInfo.InContentProcessor)
				path = @"Data\Textures\" + texture + ".png";
			else  //..\..\..\Owlboy\Data\Textures\
				path = Path.Combine("..","..","..","Owlboy","Data","Textures",texture + ".png");

			var fq = Path.GetFullPath(path);

            using (Stream stream = FileExt.OpenRead(path))
            {
                return Texture2D.FromStream(graphics, stream);
            }
		}

        private Texture2D GetTexture(TextureMetadata meta)
        {
            // The pickled slice holds width × height × 4 bytes of RGBA as written by the build,
            // which is the byte count handed to the upload.
            var source = LZ4Pickler.Unpickle(body, meta.start, meta.length);
            var tex = new Texture2D(graphics, meta.width, meta.height);
            // Debug
            tex.Name = meta.path;

            // Pinning stops the collector from moving the array while its raw address is passed to
            // the texture upload; the handle is freed right after.
            GCHandle pin = GCHandle.Alloc(source, GCHandleType.Pinned);
            IntPtr pointer = pin.AddrOfPinnedObject();
            tex.SetDataPointerEXT(0, null, pointer, source.Length);
            pin.Free();
            return tex;
        }

        /// <summary>
        /// Gets all textures that are going to be packed.
        /// </summary>
        /// <returns>Relative paths with 'Data\Textures'</returns>
        public static string[] GetTexturesToBePacked(string owlboyPath = null)
        {
            // Both lists are lowercase with a content\textures\ prefix, so exact matches are not
            // added twice, while project entries missing from disk still join the list.
            var textures = ContentProjectParser.GetAllImages(owlboyPath);
            var texPaths = ContentProjectParser.GetTexturePaths(owlboyPath);

            foreach (var tex in texPaths)
            {
                if (!textures.Contains(tex))
                {
                    textures.Add(tex);
                }
            }

            // Example: content\textures\sub\a.png becomes Data\Textures\sub\a.png.
            return textures.Select(s => s.Replace(@"content\textures", @"Data\Textures")).ToArray();
        }

        public static string[] GetPackableTexturesNotInContentProject(string owlboyPath = null)
        {
            var textures = ContentProjectParser.GetAllImages(owlboyPath);
            var texPaths = ContentProjectParser.GetTexturePaths(owlboyPath);

            // Disk images minus project entries; the set gives the result no particular order.
            HashSet<string> set = new HashSet<string>();

            foreach(var tex in textures)
            {
                set.Add(tex);
            }

            foreach (var tex in texPaths)
            {
                set.Remove(tex);
            }

            List<string> actLeft = new List<string>();

            actLeft.AddRange(set);

            return actLeft.ToArray();
        }

        public static string[] RemoveDemoTextures(string[] texturePaths)
		{

			var textures = texturePaths.ToList();

			var demoBlacklist = new string[]
			{
				"armmonster",
				"algross",
				"backstory",
				"bonanza",
				"rastapirate",
				"bomboman",
				"owlboyfight",
				"frog",
				"fuse",
				"kaboon",
				"pirateminion",
				"advent",
				"adventattack",
				"bombohouse",
				"buccanaryshop",
				@"levels\cutscene",
				"dungeon3",
				"dungeonpirate",
				"endingfall",
				"endoftheworld",
				"finalscene",
				"mesos",
				"molstromscabin",
				"owlboylibrary",
				"podcast",
			};

			// A path is dropped when it contains any listed word, or bakedatlas, unless it also
			// contains dungeonvellie; matching is case-sensitive on the lowercase paths.
			for (int i = 0; i < textures.Count; i++)
			{
				var tex = textures[i];
				bool isDemo = false;
				foreach (var disallowed in demoBlacklist)
				{
					if (tex.Contains(disallowed) && !tex.Contains("dungeonvellie"))
					{
						// Stepping i back after RemoveAt keeps the loop on the entry that slid
						// into this slot.
						textures.RemoveAt(i); 
						isDemo = true;
						i--;
						break;
					}
				}
                if(!isDemo && tex.Contains("bakedatlas") && ! tex.Contains("dungeonvellie"))
                {
                    textures.RemoveAt(i);
                    i--;
                }
			}

			return textures.ToArray();
		}

        public static bool PackExists()
        {
            return  FileExt.Exists(@"Data\Textures\Pack-header.pak") && FileExt.Exists(@"Data\Textures\Pack-body.pak");
        }

        public static void BuildTexturePack(string owlboyPath = null, bool demo = false)
        {
            string headerPath = @"Pack-header.pak";
            string packPath = @"Pack-body.pak";
            string checksumPath = @"md5-checksums.txt";

            
            // Demo builds write separate header, body and checksum files so the full pack is left
            // in place.
            if(demo)
            {
                headerPath = @"Pack-header-demo.pak";
                packPath = @"Pack-body-demo.pak";
                checksumPath = "md5-checksums-demo.pak";
            }

            var texturePaths = GetTexturesToBePacked(owlboyPath);

            // Computed from the unfiltered lists, so in demo builds it can name textures the demo
            // filter later removes.
            var extraPaths = GetPackableTexturesNotInContentProject(owlboyPath);

            if(demo)
                texturePaths = RemoveDemoTextures(texturePaths);

            Console.WriteLine("Textures that were not in original content project, but included in published texture pack:");
            foreach(var tex in extraPaths)
            {
                Console.WriteLine(tex);
            }

            InternalBuildTexturePack(texturePaths, owlboyPath, headerPath, packPath,checksumPath);
        }

        private static void InternalBuildTexturePack(string[] texturePaths, string owlboyPath, string headerPath, string packPath,string checksumPath)
        {
            // Outside the content processor this step writes nothing.
            if (!GameInfo.InContentProcessor)
                return;


            var basePath = owlboyPath ?? "";

            Console.ResetColor();
            Console.WriteLine("Starting texture pack rebuild...");
            var chunks = new (string path, int width, int height, byte[] bytes)[texturePaths.Length];
            ParallelOptions opts = new ParallelOptions();
            opts.MaxDegreeOfParallelism = 8;

            // Each iteration writes only its own slot of chunks, so the parallel loop needs no
            // locking.
            Parallel.For(0, texturePaths.Length, (index) =>
            {
                // The paths carry the texture folder, which the names and the lookups leave out.
                var texturePath = texturePaths[index].Replace(@"Data\Textures\", "");
                // Joined under the given Owlboy folder, or the working directory when none is
                // passed.
                var realPath = Path.Combine(basePath, "Data", "Textures", texturePath);
                Bitmap bitmap = Image.Load<Rgba32>(realPath);
                Texture2D tex1 = new Texture2D(null, bitmap.Width, bitmap.Height);
                tex1.SetData(bitmap.Data);

                int w = bitmap.Width;
                int h = bitmap.Height;


                var data = bitmap.Data;
                // Four bytes per pixel: a 2 × 3 image has 6 pixels and 24 raw bytes, copied from
                // the pixel words as bytes before pickling.
                var rawSize = data.Length * 4;
                var target = new byte[rawSize];
                MemoryMarshal.Cast<uint, byte>(data).CopyTo(target);

                var encodedBytes = LZ4Pickler.Pickle(target);

                // The stored path is relative to Data\Textures and still ends in .png; the header
                // drops the extension.
                chunks[index] = (texturePath, w, h, encodedBytes);
            });

            //Order chunks by filename to ensure checksum is same every time unchanged.
            chunks.TimSort((a, b) => a.path.CompareTo(b.path));

            // Header and body both follow the sorted order, which uses the culture-aware string
            // CompareTo, not an ordinal comparison.
            var headerPathStr = Path.Combine(basePath, "Data", "Textures", headerPath);
            using (FileStream headerFile = File.Create(headerPathStr))
            using (BinaryWriter headerWriter = new BinaryWriter(headerFile))
            {
                // First pass sizes the header: 12 bytes of counts, then per entry five integers
                // (20 bytes) plus the UTF-8 name; names of 5 and 7 bytes give 12 + 25 + 27 = 64.
                int headerOffset = 12;
                int packLength = 0;
                foreach (var chunk in chunks)
                {
                    var path = chunk.path;
                    var width = chunk.width;
                    var height = chunk.height;
                    var bytes = chunk.bytes;

                    var noExtPath = path.Replace(".png", "");
                    var nameBytes = Encoding.UTF8.GetBytes(noExtPath);
                    headerOffset += nameBytes.Length;

                    headerOffset += 20;
                    packLength += bytes.Length;
                }

                headerWriter.Write(headerOffset);
                headerWriter.Write(packLength);
                headerWriter.Write(chunks.Length);

                // Starts are running sums of pickled sizes in sorted order, the order the body is
                // written in too: sizes 300 and 80 give starts 0 and 300.
                int packIndex = 0;

                foreach (var chunk in chunks)
                {
                    var path = chunk.path;
                    var width = chunk.width;
                    var height = chunk.height;
                    var bytes = chunk.bytes;

                    var noExtPath = path.Replace(".png", "");

                    var nameBytes = Encoding.UTF8.GetBytes(noExtPath);
                    headerWriter.Write(nameBytes.Length);
                    headerWriter.Write(nameBytes);
                    headerWriter.Write(bytes.Length);
                    headerWriter.Write(width);
                    headerWriter.Write(height);
                    headerWriter.Write(packIndex);

                    packIndex += bytes.Length;
                }
            }

            //Order chunks by filename to ensure checksum is same every time unchanged.
            chunks.TimSort((a, b) => a.path.CompareTo(b.path));

            // The body is the pickled chunks back to back with no separators, so only the header
            // offsets divide it.
            using (FileStream packFile = File.Create(Path.Combine(basePath, "Data", "Textures", packPath)))
            using (BinaryWriter packWriter = new BinaryWriter(packFile))
            {
                foreach (var chunk in chunks)
                {
                    var path = chunk.path;
                    var width = chunk.width;
                    var height = chunk.height;
                    var bytes = chunk.bytes;

                    packWriter.Write(bytes);
                }
            }

            // Hashes are taken from the files as written to disk, read back in full.
            byte[] bytes1 = FileExt.ReadAllBytes( Path.Combine(basePath, "Data", "Textures", headerPath));
            byte[] bytes2 = FileExt.ReadAllBytes(Path.Combine(basePath, "Data", "Textures", packPath));

            string origChkHeader = null;
            string origChkBody = null;

            // Old checksums are read only when a file with at least two lines exists, and serve
            // only to report whether the pack changed.
            if (File.Exists(Path.Combine(basePath, "Data", "Textures", checksumPath))) //Read originals
            {
                var lines = File.ReadAllLines(Path.Combine(basePath, "Data", "Textures", checksumPath));
                if(lines.Length > 1)
                {
                    origChkHeader = lines[0];
                    origChkBody = lines[1];
                }
            }

            string newChkHeader = null;
            string newChkBody = null;

            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                var headerBytes = md5.ComputeHash(bytes1);
                var bodyBytes = md5.ComputeHash(bytes2);

                using (FileStream chkFile = File.OpenWrite(Path.Combine(basePath, "Data", "Textures", checksumPath)))
                using (StreamWriter chkWriter = new StreamWriter(chkFile))
                {
                    // Writes lowercase hex, header line then body line, the format VerifyChecksums
                    // parses.
                    for (int i = 0; i < headerBytes.Length; i++)
                    {
                        var bt = headerBytes[i];
                        var str = bt.ToString("x2");
                        chkWriter.Write(str);
                        newChkHeader += str;
                    }
                    chkWriter.WriteLine();
                    for (int i = 0; i < bodyBytes.Length; i++)
                    {
                        var bt = bodyBytes[i];
                        var str = bt.ToString("x2");
                        chkWriter.Write(str);
                        newChkBody += str;
                    }
                }

            }

           

            // An unchanged pack prints only the completion line; a changed one also prints the
            // rebuilt notice, and a first build the new-pack notice.
            if(origChkHeader != null)
            {
                if (! ( origChkHeader.Equals(newChkHeader) && origChkBody.Equals(newChkBody))  )
                {
                    Console.WriteLine("Texture pack rebuilt.");
                }
            }
            else
            {
                Console.WriteLine("New texture pack built.");
            }

            Console.WriteLine("Completed!");
        }

        /// <summary>
        /// Builds the full, non-demo pack relative to the working directory.
        /// </summary>
        public void Build()
        {
            BuildTexturePack(null, false);
        }

        public int GetTextureNameIndex(string name)
        {
            // Throws KeyNotFoundException for a name not in the header; lookup ignores case.
            return indexLookup[name];
        }

        /// <summary>
        /// Index order is header order, which is the build's sorted order.
        /// </summary>
        public string GetTextureName(int index)
        {
            return textureNames[index];
        }

        /// <summary>
        /// Returns the header fields for a name without the Data\Textures\ prefix or .png, and
        /// throws with the path in the message when it is missing.
        /// </summary>
        public (int start, int width, int height, int length) GetTextureByteIndex(string path)
        {
            if (textureLookup.TryGetValue(path, out var outer))
            {
                return (outer.start, outer.width, outer.height, outer.length);
            }
            throw new Exception(path + " not found while packing map.");
        }
    }
}
