/*
 * Holds every event script in two pack files: a header mapping case-insensitive event names to
 * LZ4-pickled slices, and the body blob holding those slices. Load parses the header into lookups,
 * reads the whole body into memory and compares both files with the md5 text file, throwing on any
 * difference. LoadEvent then unpickles one slice into text lines, or reads the loose .lvl file
 * when the name is not in the pack. BuildEventPack writes the same three files from the content
 * project's event list, in the layout Load expects.
 */
using System;
using System.IO;
using System.Collections.Generic;
using K4os.Compression.LZ4;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Owlboy
{
	public partial class EventPack
	{
		/// <summary>
		/// Start and length are byte offsets into the body blob for one pickled event.
		/// </summary>
		struct EventPackMeta
		{
			public string path;
			public int start;
			public int length;
		}

		byte[] body;
		byte[] target;
		int decodedLength;
		int headerLength;
		static long time;
		static int loads;

		readonly Dictionary<string, EventPackMeta> eventLookup = new Dictionary<string, EventPackMeta>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, int> indexLookup = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		readonly List<string> eventNames = new List<string>();

		public EventPack()
		{
			Load();
		}

		public void Load()
		{
			int bodyLength = 0;
			byte[] headerBytes = FileExt.ReadAllBytes(@"Data\Events\Pack-header.pak");
			using (MemoryStream input = new MemoryStream(headerBytes))
			using (BinaryReader binaryReader = new BinaryReader(input))
			{
				// Header layout: header length, body length, entry count, then per entry a name
				// length, the UTF-8 name, the pickled length and its start in the body.
				headerLength = binaryReader.ReadInt32();
				bodyLength = binaryReader.ReadInt32();
				int entryCount = binaryReader.ReadInt32();
				for (int i = 0; i < entryCount; i++)
				{
					int nameLength = binaryReader.ReadInt32();
					byte[] bytes = binaryReader.ReadBytes(nameLength);
					int length = binaryReader.ReadInt32();
					int start = binaryReader.ReadInt32();
					EventPackMeta metadata = new EventPackMeta
					{
						path = Encoding.UTF8.GetString(bytes),
						start = start,
                        length = length
					};
                    
					// A repeated name overwrites the earlier lookup entries while eventNames keeps
					// both, so the index then points at the last one.
					eventLookup[metadata.path] = metadata;
					indexLookup[metadata.path] = eventNames.Count;
                    eventNames.Add(metadata.path);
				}

			}

			// Checksums are compared against the bytes just read, so a mismatch makes Load, and
			// with it the constructor, throw after the lookups are already filled.
			body = FileExt.ReadAllBytes(@"Data\Events\Pack-body.pak");
            target = new byte[body.Length];

            //Verify checksums
           
            VerifyChecksums(headerBytes,body);
        }

        private static void VerifyChecksums(byte[] headerBytes, byte[] bodyBytes)
        {
            byte[] headerHash,bodyHash;

            using (var md5 = MD5.Create())
            {
                headerHash = md5.ComputeHash(headerBytes);
                bodyHash = md5.ComputeHash(bodyBytes);
            }

            //Read original checksums
            var lines = FileExt.ReadAllLines(@"Data\Events\md5-checksums.txt");
            
            var origHeaderHass = lines[0];
            var origBodyHash = lines[1];

            var buffer = new StringBuilder();

            // Walks the stored hex line from its end two characters at a time and compares each
            // pair with the hash byte at the matching position from the back; for a 32-character
            // line the last pair is checked against byte 15 of the 16-byte MD5. Any differing byte
            // throws.
            int headerIdx = headerHash.Length - 1;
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
                    throw new Exception("The event file seems to be corrupt. Please verify the integrity of game files in Steam, or re-download the game.");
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
                    throw new Exception("The event file seems to be corrupt. Please verify the integrity of game files in Steam, or re-download the game.");
                }

                headerIdx--;
                buffer.Clear();
            }

        }

		public string[] LoadEvent(int start, int length)
		{
			// Builds a nameless entry so callers holding stored offsets can unpickle a slice
			// without a name lookup.
			EventPackMeta metadata = new EventPackMeta
			{
                start = start,
				length = length
			};
			return GetEvent(metadata);
        }

		public string[] LoadEvent(string eventName)
		{
            // Doubled forward slashes become one backslash first; the single-slash pass then
            // catches the rest, giving names in the pack's backslash form.
            eventName = eventName.Replace("//", "\\");
            eventName = eventName.Replace("/", "\\");

            if(eventName.StartsWith("Data\\Events\\"))
            {
                eventName = eventName.Replace("Data\\Events\\", "");
            }

            // Lookup ignores case; names in the pack carry no Data\Events\ prefix and no .lvl
            // extension.
            if (eventLookup.TryGetValue(eventName, out EventPackMeta value))
			{
				return GetEvent(value);
			}
			return FileExt.ReadAllLines("Data\\Events\\" + eventName + ".lvl");
		}

        private string[] GetEvent(EventPackMeta meta)
        {
            var mba = LZ4Pickler.Unpickle(body,meta.start, meta.length);
            var str = Encoding.UTF8.GetString(mba);
            // Splitting only on line feeds leaves a trailing carriage return on each line of text
            // saved with CRLF endings.
            return str.Split('\n');
        }

        public static string[] GetEventsToBePacked(string owlboyPath = null, bool demo = false)
        {
            //We will pack original paths, too.
            return ContentProjectParser.GetEventPaths(owlboyPath, demo).ToArray();
        }

        static string P(params string[] parts) => Path.Combine(parts);

        public static bool PackExists()
        {
            // Checks only the two pack files, not the checksum file that Load also reads.
            return FileExt.Exists(@"Data\Events\Pack-header.pak") && FileExt.Exists(@"Data\Events\Pack-body.pak");
        }

        public void Build()
        {
            BuildEventPack(null, false);
        }

        /// <summary>
        /// Writes the files Load reads: every event's text LZ4-pickled into the body in name order,
        /// the header of names (without "Data\Events\" and ".lvl"), lengths and starts, and the
        /// md5 lines VerifyChecksums compares.
        /// </summary>
        public static void BuildEventPack(string owlboyPath = null, bool demo = false)
        {
            var basePath = owlboyPath ?? "";
            // Ordinal sorting makes the byte layout, and so the checksums, repeatable for the same
            // inputs.
            var chunks = GetEventsToBePacked(owlboyPath, demo)
                .Select(p => (name: p.Replace(@"Data\Events\", "").Replace(".lvl", ""), bytes: LZ4Pickler.Pickle(FileExt.ReadAllBytes(Path.Combine(basePath, p)))))
                .OrderBy(c => c.name, StringComparer.Ordinal).ToArray();
            var header = new MemoryStream();
            using (var writer = new BinaryWriter(header))
            {
                // Each entry takes 12 bytes of integers plus its name; two names of 1 and 2 bytes
                // give 12 + 13 + 14 = 39.
                writer.Write(12 + chunks.Sum(c => Encoding.UTF8.GetByteCount(c.name) + 12));
                writer.Write(chunks.Sum(c => c.bytes.Length));
                writer.Write(chunks.Length);
                // Starts are running sums of pickled sizes in sorted order, matching the body
                // built by concatenating chunks in that order: sizes 100 and 40 give starts 0 and
                // 100.
                int start = 0;
                foreach (var chunk in chunks)
                {
                    var nameBytes = Encoding.UTF8.GetBytes(chunk.name);
                    writer.Write(nameBytes.Length);
                    writer.Write(nameBytes);
                    writer.Write(chunk.bytes.Length);
                    writer.Write(start);
                    start += chunk.bytes.Length;
                }
            }
            byte[] headerBytes = header.ToArray(), bodyBytes = chunks.SelectMany(c => c.bytes).ToArray();
            var dir = Path.Combine(basePath, "Data", "Events");
            File.WriteAllBytes(Path.Combine(dir, "Pack-header.pak"), headerBytes);
            File.WriteAllBytes(Path.Combine(dir, "Pack-body.pak"), bodyBytes);
            // Lowercase hex, header line first and body line second, as VerifyChecksums reads
            // them.
            using (var md5 = MD5.Create())
                File.WriteAllLines(Path.Combine(dir, "md5-checksums.txt"), new[] { headerBytes, bodyBytes }.Select(b => string.Concat(md5.ComputeHash(b).Select(x => x.ToString("x2")))));
        }
    }
}
