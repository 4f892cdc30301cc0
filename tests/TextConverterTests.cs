/*
 * Checks TextConverter3 in both directions, plus IntUtil's integer parsing. The round-trip tests
 * feed ConvertToText's output straight back to ConvertToBytes and expect the original bytes, so
 * the text format and its parser must change together. In text, a label is named by its hex byte
 * offset, and that offset is recomputed when bytes are rebuilt.
 */
using System;
using Xunit;

namespace WizardsClimberDecrypt
{
    public class TextConverterTests
    {
        TextConverter3 converter = new TextConverter3();

        [Fact]
        public void LabelsAreNamedByOffsetAndRecomputed()
        {
            // @CR, label at 1: @GOTO forward to 0xD, @GOTO back to 1, label at 0xD: @EXIT.
            byte[] script = { 0x05, 0x15, 0x92, 0x00, 0x00, 0x00, 0x0D, 0x15, 0x92, 0x00, 0x00, 0x00, 0x01, 0x78 };
            string text = converter.ConvertToText(script);
            Assert.Equal("@CR\n:1\n@GOTO :D:\n@GOTO :1:\n:D\n@EXIT\n", text);

            // Prepending one @CR shifts every instruction by a byte, so the two targets move from
            // 0xD and 1 to 0xE and 2. This shows that targets come from where the labels now
            // stand, not from their names.
            byte[] moved = converter.ConvertToBytes("@CR\n" + text);
            Assert.Equal(new byte[] { 0x05, 0x05, 0x15, 0x92, 0x00, 0x00, 0x00, 0x0E,
                0x15, 0x92, 0x00, 0x00, 0x00, 0x02, 0x78 }, moved);
        }

        [Fact]
        public void LabelEdgeCases()
        {
            // An integer operand holding 0x92 is not a reference.
            Assert.Equal("@RUN -1845493760 \\x06\n",
                converter.ConvertToText(new byte[] { 0x2B, 0x82, 0x92, 0x00, 0x00, 0x00, 0x06 }));
            // Nor is an untagged operand of @IF, so the @GOTO after it keeps its label.
            Assert.Equal("@IF \\x30 \\x00 \\x92 \\x05 \\x05\n@GOTO :D:\n@CR\n:D\n@EXIT\n",
                converter.ConvertToText(new byte[] { 0x1A, 0x30, 0x00, 0x92, 0x05, 0x05, 0x15, 0x92, 0x00, 0x00, 0x00, 0x0D, 0x05, 0x78 }));
            // A reference to a label never defined keeps 0.
            Assert.Equal(new byte[] { 0x15, 0x92, 0x00, 0x00, 0x00, 0x00 }, converter.ConvertToBytes("@GOTO :NONE:"));
            // Defining the same label twice is rejected instead of resolving to either position.
            Assert.Throws<ArgumentException>(() => converter.ConvertToBytes(":A @CR :A"));
        }

        [Fact]
        public void ForcedOperandsRoundTrip()
        {
            // @IF takes three operands of 1, 3 and 5 bytes; @SET takes two that equal instruction codes.
            byte[] script = { 0x1A, 0x05, 0x30, 0x02, 0x00, 0x90, 0x01, 0x02, 0x03, 0x04, 0x05,
                0x0A, 0x0B, 0x17, 0x05 };
            string text = converter.ConvertToText(script);
            Assert.Equal("@IF \\x05 \\x30 \\x02 \\x00 \\x90 \\x01 \\x02 \\x03 \\x04\n@CR\n@SET \\x0B \\x17\n@CR\n", text);
            // The bytes must come back unchanged, including the operands that equal instruction
            // codes.
            Assert.Equal(script, converter.ConvertToBytes(text));
        }

        [Fact]
        public void StringsRoundTripWithEscapes()
        {
            byte[] body = { 0x93, 0xFA, 0x96, 0x7B, 0x00, 0x0D, 0x0A, 0x09, 0x1B, 0x22, 0x5C };
            byte[] script = new byte[body.Length + 2];
            script[0] = 0x88;
            script[1] = (byte)body.Length;
            body.CopyTo(script, 2);

            string text = converter.ConvertToText(script);
            // Special bytes come out as escapes such as \0, \r, \n, \t, \x1B, \" and \\, and the
            // rebuilt length byte must again equal body.Length.
            Assert.Equal("\"日本\\0\\r\\n\\t\\x1B\\\"\\\\\"\n", text);
            Assert.Equal(script, converter.ConvertToBytes(text));
        }

        [Fact]
        public void MalformedTokensAreDropped()
        {
            // Tokens that do not parse add no bytes, so only @CR and var1F0 produce output here.
            Assert.Equal(new byte[] { 0x05, 0x22, 0x01, 0xF0 },
                converter.ConvertToBytes("@NOPE @CR varZZ 12x \\xZZ - foo var1F0"));
        }

        [Theory]
        [InlineData("10", true, 10)]
        [InlineData("-5", true, -5)]
        [InlineData("0x1F", true, 31)]
        [InlineData("-0x10", true, -16)]
        [InlineData("FFh", true, 255)]
        [InlineData("1Fh", false, 0)]
        [InlineData("0x1f", false, 0)]
        [InlineData("0x123456789", false, 0)]
        [InlineData("-", false, 0)]
        [InlineData("0x", false, 0)]
        public void IntUtilParsesDecimalAndUppercaseHex(string text, bool ok, int value)
        {
            int parsed;
            // Hex is accepted with a 0x prefix or an h suffix, and a leading minus is allowed.
            // Lowercase digits, values wider than 32 bits, and a bare sign or prefix all fail. The
            // parsed value is compared only on success.
            Assert.Equal(ok, IntUtil.TryParse(text, out parsed));
            if (ok)
                Assert.Equal(value, parsed);
        }
    }
}
