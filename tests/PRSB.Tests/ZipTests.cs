/*
 * Checks ZipClass output by reading it back with SharpZipLib. Each test instance gets its own temp
 * folder under a GUID name, holding data/a.txt and data/sub/b.txt (20000 'b's), and Dispose
 * deletes it. Entries lists entry names in archive order, and Read returns one entry's text.
 */
using System;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.BZip2;
using ICSharpCode.SharpZipLib.Zip;
using PELDERIX.Library.ZipUtils;
using Xunit;

namespace PRSB.Tests
{
    /// <summary>ZipClass archives, read back with SharpZipLib.</summary>
    public class ZipTests : IDisposable
    {
        /// <summary>
        /// The GUID keeps parallel or repeated runs from sharing files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "prsb-zip-" + Guid.NewGuid().ToString("N"));

        public ZipTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "data", "sub"));
            File.WriteAllText(Path.Combine(dir, "data", "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(dir, "data", "sub", "b.txt"), new string('b', 20000));
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The names come back in the order they are stored, so the asserts also fix the entry
        /// order.
        /// </summary>
        static string[] Entries(string zip)
        {
            using (var file = new ZipFile(zip))
            {
                return file.Cast<ZipEntry>().Select(e => e.Name).ToArray();
            }
        }

        static string Read(string zip, string name)
        {
            using (var file = new ZipFile(zip))
            using (var reader = new StreamReader(file.GetInputStream(file.GetEntry(name))))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void CompressDirectoryNamesEntriesFromTheFolderOrItsRoot()
        {
            string data = Path.Combine(dir, "data");
            string zip = Path.Combine(dir, "dir.zip");
            // Mono's paths and the code's backslash ones (MONO_IOMAP), each with and without a trailing separator.
            foreach (string folder in new[] { data, data + "/", data.Replace('/', '\\'), data.Replace('/', '\\') + "\\" })
            {
                new ZipClass().CompressDirectory(zip, folder, true, false);
                Assert.Equal(new[] { "a.txt", "sub/b.txt", "sub/" }, Entries(zip));
                new ZipClass().CompressDirectory(zip, folder, true, true);
                Assert.Equal(new[] { "data/a.txt", "data/", "data/sub/b.txt", "data/sub/" }, Entries(zip));
            }
            // The 20000-character file must come back unchanged after compression.
            Assert.Equal(new string('b', 20000), Read(zip, "data/sub/b.txt"));

            // With the third argument false, the sub folder and its file are left out.
            new ZipClass().CompressDirectory(zip, data, false, false);
            Assert.Equal(new[] { "a.txt" }, Entries(zip));
        }

        [Fact]
        public void CompressFilesKeepsFullPathsAndSkipsMissingFiles()
        {
            string zip = Path.Combine(dir, "files.zip");
            string a = Path.Combine(dir, "data", "a.txt");
            var zipper = new ZipClass();
            // An earlier call on the same ZipClass instance must not carry entries into the next
            // archive.
            zipper.CompressDirectory(Path.Combine(dir, "dir.zip"), Path.Combine(dir, "data"), true, false);
            zipper.CompressFiles(zip, new[] { a, Path.Combine(dir, "missing.txt") });
            // The missing file is skipped, so the single entry is named from the full path by
            // ZipEntry.CleanName.
            Assert.Equal(ZipEntry.CleanName(a), Assert.Single(Entries(zip)));
            Assert.Equal("alpha", Read(zip, ZipEntry.CleanName(a)));
        }

        [Fact]
        public void CompressFileAndDecompressFileAreBZip2()
        {
            string source = Path.Combine(dir, "data", "sub", "b.txt");
            string packed = Path.Combine(dir, "b.bz");
            // CompressFile writes a bare BZip2 stream rather than a zip archive.
            new ZipClass().CompressFile(packed, source);
            using (var input = File.OpenRead(packed))
            using (var output = new MemoryStream())
            {
                // Passing false means Decompress leaves both streams open; the using blocks close
                // them.
                BZip2.Decompress(input, output, false);
                Assert.Equal(new string('b', 20000), System.Text.Encoding.ASCII.GetString(output.ToArray()));
            }
            string restored = Path.Combine(dir, "restored.txt");
            // DecompressFile takes the output path first and the packed file second, the same
            // order as CompressFile.
            new ZipClass().DecompressFile(restored, packed);
            Assert.Equal(File.ReadAllText(source), File.ReadAllText(restored));
        }
    }
}
