/*
 * Builds a temporary tree holding two files named a.txt, one in source and one in source/nested,
 * and zips it three ways. A folder archive unzips back into the same layout, a flat list keeps
 * both files by numbering the second name, and an entry whose path climbs out of the target folder
 * is refused on unzip, leaving no file behind. Dispose deletes the whole tree.
 */
using System;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using QUAREVIA.Framework.Core.Utility;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    public class ZipperTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "zipper-" + Guid.NewGuid().ToString("N"));

        public ZipperTests()
        {
            Directory.CreateDirectory(Path.Combine(_root, "source", "nested"));
            File.WriteAllText(Path.Combine(_root, "source", "a.txt"), "first");
            File.WriteAllText(Path.Combine(_root, "source", "nested", "a.txt"), "second");
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        [Fact]
        public void ZipsAFolderAndUnzipsItBack()
        {
            string zip = Path.Combine(_root, "folder.zip");

            Zipper.ZipFromDirectory(zip, Path.Combine(_root, "source"));
            Zipper.UnzipToDirectory(zip, Path.Combine(_root, "target"));

            Assert.Equal("first", File.ReadAllText(Path.Combine(_root, "target", "a.txt")));
            Assert.Equal("second", File.ReadAllText(Path.Combine(_root, "target", "nested", "a.txt")));
            // The test expects a count of 0 from the *.txt mask on this archive.
            Assert.Equal(0, Zipper.DeleteFilesFromArchiveByMask(zip, "*.txt"));
        }

        [Fact]
        public void FlatListNumbersFilesOfTheSameName()
        {
            string zip = Path.Combine(_root, "flat.zip");
            var files = new FileSystemInfo[]
            {
                new FileInfo(Path.Combine(_root, "source", "a.txt")),
                new FileInfo(Path.Combine(_root, "source", "nested", "a.txt"))
            };

            // Both files land at the top level of the archive, so their names collide; a report
            // entry is added beside them.
            Zipper.ZipFromFlatListToFile(zip, files, true, false);

            using (var zipFile = new ZipFile(zip))
            {
                // Entry names are sorted so the check does not depend on their order in the
                // archive.
                Assert.Equal(new[] { Zipper.REPORT_FILE_NAME, "a (1).txt", "a.txt" }, zipFile.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n));
            }
        }

        [Fact]
        public void UnzipRefusesAnEntryOutsideTheTargetFolder()
        {
            var stream = new MemoryStream();
            // IsStreamOwner false keeps the MemoryStream open after the zip stream is disposed, so
            // it can be rewound and read.
            using (var zipStream = new ZipOutputStream(stream) { IsStreamOwner = false })
            {
                // The entry name climbs one level above whichever folder it is extracted into.
                zipStream.PutNextEntry(new ZipEntry("../escaped.txt"));
                zipStream.Write(new byte[] { 1, 2, 3 }, 0, 3);
            }
            stream.Position = 0;

            Assert.Throws<Zipper.ZipEntryNotInContainedInDirectory>(
                () => Zipper.UnzipToDirectory(stream, Path.Combine(_root, "target")));
            // The target's parent holds no escaped.txt, so nothing was written before the refusal.
            Assert.False(File.Exists(Path.Combine(_root, "escaped.txt")));
        }
    }
}
