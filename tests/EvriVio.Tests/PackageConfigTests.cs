/*
 * Checks that PackageConfig.SetValues writes into resources/packageConfig.json under the app's
 * base directory: it changes an existing key, adds a new one and leaves the rest as they were.
 */
using EvriVio.Update.Entity;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace EvriVio.Tests
{
    public class PackageConfigTests
    {
        [Fact]
        public void SetValuesUpdatesAndAddsKeysInThePackageFile()
        {
            var dir = Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resources"));
            var file = Path.Combine(dir.FullName, "packageConfig.json");
            File.WriteAllText(file, "{\"version\":\"1.0.0\",\"channel\":\"web\"}");
            try
            {
                PackageConfig.SetValues(new Dictionary<string, string> { { "version", "1.0.1" }, { "autoUpdate", "true" } });

                Assert.Equal("1.0.1", PackageConfig.GetValue("version"));
                Assert.Equal("true", PackageConfig.GetValue("autoUpdate"));
                Assert.Equal("web", PackageConfig.GetValue("channel"));
            }
            finally
            {
                // The file is deleted in finally so that other tests don't read these values.
                File.Delete(file);
            }
        }
    }
}
