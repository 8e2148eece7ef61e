/*
 * Checks that constructing MyClass logs a refused key check, with the error log redirected into a
 * fresh temp folder.
 */
using System;
using System.IO;
using MyLibrary;
using Xunit;

namespace MyLibrary.Tests
{
    public class MyClassTests
    {
        [Fact]
        public void KeyCheckRefusalIsWrittenToTheErrorLog()
        {
            var dataHome = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dataHome);
            // On Unix, .NET resolves LocalApplicationData from XDG_DATA_HOME, so the log lands
            // under dataHome; the setting is process-wide.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);

            new MyClass();

            var log = File.ReadAllText(Path.Combine(dataHome, "EllaLio", "Log", "ErrorLog.txt"));
            Assert.Contains("Function Name -:KeyCheck", log);
            Assert.Contains("Exception -:Key server refused key 1308174433", log);
        }
    }
}
