/*
 * Round-trips a small text file through ValnoNix.ZipFile and ExtractZipFile in a fresh random temp
 * folder. It checks the returned path and the restored content, and that extraction deletes the
 * archive.
 */
using System.IO;
using EvriVio.FontLogic.Utils;
using Xunit;

namespace EvriVio.Tests
{
    public class ValnoNixTests
    {
        [Fact]
        public void ZippedFileExtractsBackAndTheZipIsRemoved()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var source = Path.Combine(dir, "font.ttf");
            File.WriteAllText(source, "font bytes");
            var zip = Path.Combine(dir, "font.zip");
            // A positive return value is taken as success.
            Assert.True(ValnoNix.ZipFile(source, zip, "", "") > 0);

            var outDir = Directory.CreateDirectory(Path.Combine(dir, "out")).FullName;
            var extracted = ValnoNix.ExtractZipFile(zip, "", outDir);

            Assert.Equal(Path.Combine(outDir, "font.ttf"), extracted);
            Assert.Equal("font bytes", File.ReadAllText(extracted));
            // Extraction is expected to remove the archive it read.
            Assert.False(File.Exists(zip));
        }
    }
}
