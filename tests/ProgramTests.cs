/*
 * Runs Main end to end through temporary files for both commands, checking the exit code of 0 and
 * the exact output. totext turns a small script into one line per instruction, with its labels on
 * their own lines, and tobytes turns text back into script bytes.
 */
using System.IO;
using Xunit;

namespace WizardsClimberDecrypt
{
    public class ProgramTests
    {
        [Fact]
        public void TotextWritesTheScriptAsText()
        {
            string script = Path.GetTempFileName();
            string text = Path.GetTempFileName();
            // @TEXT "あ", label at 5, @SET var01 7, @GOTO back to the label.
            File.WriteAllBytes(script, new byte[] { 0x02, 0x88, 0x02, 0x82, 0xA0,
                0x0A, 0x22, 0x00, 0x01, 0x82, 0x00, 0x00, 0x00, 0x07, 0x15, 0x92, 0x00, 0x00, 0x00, 0x05 });

            Assert.Equal(0, Program.Main(new[] { "totext", script, text }));
            Assert.Equal("@TEXT \"あ\"\n:5\n@SET var01 7\n@GOTO :5:\n", File.ReadAllText(text));
        }

        [Fact]
        public void TobytesWritesTheTextAsScript()
        {
            string text = Path.GetTempFileName();
            string script = Path.GetTempFileName();
            File.WriteAllText(text, "@CR\n:L\n@GOTO :L:\n\"a\"\n");

            // The name L is not kept in the output: the reference is written as the byte offset
            // where :L stands, which is 1 after the single-byte @CR.
            Assert.Equal(0, Program.Main(new[] { "tobytes", text, script }));
            Assert.Equal(new byte[] { 0x05, 0x15, 0x92, 0x00, 0x00, 0x00, 0x01, 0x88, 0x01, 0x61 },
                File.ReadAllBytes(script));
        }
    }
}
