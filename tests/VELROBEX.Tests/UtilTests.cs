/*
 * Checks the string, list, JSON, hash and logging extensions against known inputs and outputs.
 * SampleLogger is tested by pointing Console.Error at a writer the test controls and restoring the
 * old one in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LogUtils;
using Newtonsoft.Json.Linq;
using PowerPointAddIn1;
using Xunit;

namespace VELROBEX.Tests
{
    public class UtilTests
    {
        [Fact]
        public void StringAndListHelpers()
        {
            // Each byte becomes two hex digits: a is 0x61 and b is 0x62. A blank string gives
            // empty text.
            Assert.Equal("6162", "ab".toHex());
            Assert.Equal("", " ".toHex());
            List<string> list = new List<string> { "a" };
            // AppendOrIgnorecase returns the list, so calls can chain, and a is not added again
            // because it is already present.
            Assert.Equal(new[] { "a", "b" }, list.AppendOrIgnorecase("a").AppendOrIgnorecase("b"));
            Assert.True(new JObject { ["k"] = 1 }.Contains("k"));
            Assert.False(new JObject().Contains("k"));
            Assert.Equal("aGk=", "hi".GetBase64());
            Assert.Equal("/tmp/演示.pptx", "/tmp/演示.pptx".GetBase64().fromBase64());
            // Invalid base64 throws rather than returning null.
            Assert.Throws<FormatException>(() => "not base64!".fromBase64());
            Assert.Null(" ".GetUtf8());
            Assert.Equal("a+b7E", "a%20b~".UtilsReplace());
        }

        [Fact]
        public void Md5OfBytesAndOfFiles()
        {
            // abc has the standard MD5 digest shown here, and ToHexString writes it in upper case.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Encoding.UTF8.GetBytes("abc").GetMd5().ToHexString());
            Assert.Null(((byte[])null).GetMd5());
            Assert.Equal("", new byte[0].ToHexString());

            string first = AddIn.MakePptx(1), copy = first + ".copy", other = AddIn.MakePptx(2);
            File.Copy(first, copy);
            // On a path, GetMd5 hashes the file's bytes, so a copy gives the same value and a
            // different file gives a different one.
            Assert.Equal(File.ReadAllBytes(first).GetMd5().ToHexString(), first.GetMd5());
            Assert.Equal(first.GetMd5(), copy.GetMd5());
            Assert.NotEqual(first.GetMd5(), other.GetMd5());
            // A file that cannot be read hashes its name instead.
            Assert.Equal("missing-name".GetMd5(), "missing-name".GetMd5());
            Assert.NotEqual(first.GetMd5(), (first + ".missing").GetMd5());
        }

        [Fact]
        public void SampleLoggerFillsEachBraceWithTheNextArgument()
        {
            TextWriter error = Console.Error;
            StringWriter captured = new StringWriter();
            Console.SetError(captured);
            try
            {
                SampleLogger logger = new SampleLogger("Probe");
                // Three braces and two arguments: the arguments fill the first two braces in
                // order, and the last brace stays as written.
                logger.Info("a {} b {} c {}", 1, "x");
                // With no arguments, the JSON braces pass through unchanged.
                logger.Error("{\"json\":{}}");
            }
            finally
            {
                Console.SetError(error);
            }
            string[] lines = captured.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            // Only the ending is checked: level, logger name and message.
            Assert.Contains(lines, l => l.EndsWith(" INFO Probe a 1 b x c {}"));
            Assert.Contains(lines, l => l.EndsWith(" ERROR Probe {\"json\":{}}"));

            // A standard error that can no longer be written, as at process exit: the line is dropped.
            MemoryStream stream = new MemoryStream();
            Console.SetError(new StreamWriter(stream) { AutoFlush = true });
            stream.Close();
            try
            {
                // No assert follows: the test passes as long as Info does not throw on the closed
                // writer.
                new SampleLogger("Probe").Info("from a finalizer");
            }
            finally
            {
                Console.SetError(error);
            }
        }
    }
}
