/*
 * Converts between a bytecode script and an editable text form, in both directions. ConvertToText
 * first runs FindLabels over the bytes to learn which offsets are jump targets. It then walks the
 * bytes again, printing instruction names from the code table, tagged operands (strings,
 * variables, integers, label references) and any other byte as \xNN, with a label line before each
 * target offset. ConvertToBytes splits such text into tokens with TokenReader, writes each token
 * back as bytes, records label positions, and patches every label reference in a second pass once
 * all positions are known. IntUtil.TryParse parses every number the text contains and accepts only
 * uppercase hex, which is the only hex ConvertToText prints.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace WizardsClimberDecrypt
{
    /// <summary>
    /// Holds the static code tables used by both directions. FindLabels and ConvertToText must skip
    /// operand bytes in exactly the same way, or the offsets collected would not line up with the
    /// positions ConvertToText checks.
    /// </summary>
    class TextConverter3
    {
        /// <summary>
        /// Pre-pass for ConvertToText: walks the bytes with the same operand rules and collects the
        /// 4-byte target of each 0x92 label reference. It must consume as many bytes per step as
        /// ConvertToText does, since a step out of phase would read operand bytes as codes and miss
        /// or invent targets.
        /// </summary>
        HashSet<int> FindLabels(byte[] bytes)
        {
            MemoryStream ms = new MemoryStream(bytes);
            BinaryReader br = new BinaryReader(ms);

            HashSet<int> labels = new HashSet<int>();
            // Same countdown as in ConvertToText: it is decremented before each byte is read, so a
            // value of 3 forces the next two steps to be operands.
            int forcedCountdown = 0;

            while (ms.Position < ms.Length)
            {
                if (forcedCountdown > 0)
                    forcedCountdown--;
                byte code = br.ReadByte();

                // The tag check comes first, so 0x22, which the instruction table also lists, is
                // always read here as a variable tag.
                if (specials.Contains(code))
                {
                    switch (code)
                    {
                        case 0x22:
                            // Variable tag: skip its 2-byte number.
                            ms.Position += 2;
                            break;
                        case 0x88:
                            // String tag: ReadString consumes the one-byte length and the text,
                            // which keeps the stream in step.
                            ReadString(br);
                            break;
                        case 0x82:
                            // Integer tag: skip its 4-byte value.
                            ms.Position += 4;
                            break;
                        case 0x92:
                            // The big-endian value is an offset into this same array, later
                            // compared with ms.Position in ConvertToText.
                            int index = br.ReadInt32BigEndian();
                            labels.Add(index);
                            break;
                    }
                }
                else if (forcedCountdown > 0)
                {
                    // Untagged forced operand: 1, 3 or 5 bytes, as in ConvertToText.
                    if (code >= 0x80 && code != 0x84)
                        ms.Position += 4;
                    else if (code >= 0x20)
                        ms.Position += 2;
                }
                else if (instructions.ContainsKey(code))
                {
                    // @SET forces 2 operands and @IF/@ELSEIF/@WHILE force 3, as in ConvertToText.
                    var ins = instructions[code];
                    if (ins == "@SET")
                        forcedCountdown = 3;
                    else if (ins == "@IF" || ins == "@ELSEIF" || ins == "@WHILE")
                        forcedCountdown = 4;
                }
            }

            return labels;
        }

        /// <summary>
        /// One lexical unit from TokenReader. IntValue carries the parsed number, code or byte, and
        /// StringValue holds the raw text or, for labels, the name without its colons.
        /// </summary>
        private class Token
        {
            public string StringValue;
            public int IntValue;
            public TokenType TokenType;

            public override string ToString()
            {
                // Debug form with IntValue in hex, so -1 prints as FFFFFFFF.
                return (StringValue + ", " + IntValue.ToString("X") + ", " + TokenType);
            }
        }

        /// <summary>
        /// Kinds that ConvertToBytes branches on. Invalid matches none of its branches, so such
        /// tokens are dropped without writing bytes.
        /// </summary>
        private enum TokenType
        {
            QuotedString,
            Int,
            Variable,
            Keyword,
            Label,
            LabelReference,
            Byte,
            Invalid
        }

        /// <summary>
        /// Splits text into tokens by peeking at the first non-whitespace character. Only space,
        /// tab, CR and LF separate tokens, and only quoted strings may contain them.
        /// </summary>
        private class TokenReader
        {
            TextReader tr;
            public TokenReader(TextReader tr)
            {
                this.tr = tr;
            }

            public TokenReader(string text) : this(new StringReader(text))
            { }

            static bool IsWhiteSpace(int c)
            {
                return c == ' ' || c == '\t' || c == '\r' || c == '\n';
            }

            void EatWhite()
            {
                int c = tr.Peek();
                while(IsWhiteSpace(c))
                {
                    tr.Read();
                    c = tr.Peek();
                }
            }

            public Token ReadToken()
            {
                EatWhite();

                int c = tr.Peek();

                // Peek gives -1 at end of input, and the null token returned here is what ends the
                // ConvertToBytes loop.
                if (c == -1)
                    return null;
                
                if (c == '"')
                {
                    string text = ReadQuotedString();
                    // 0x88 is the string operand tag. ConvertToBytes writes the tag itself, so this
                    // value is informational.
                    return new Token { IntValue = 0x88, TokenType = TokenType.QuotedString, StringValue = text };
                }

                if (c == '@')
                {
                    string text = ReadUntilWhitespace();
                    int val = -1;
                    // Looks the name up in the name-to-code map built from the same table as
                    // instructions. An unknown @ name becomes Invalid with IntValue -1.
                    if (instructionsInverse.ContainsKey(text))
                        val = instructionsInverse[text];

                    if (val != -1)
                        return new Token { StringValue = text, IntValue = val, TokenType = TokenType.Keyword };
                    else
                        return new Token { StringValue = text, IntValue = val, TokenType = TokenType.Invalid };
                }

                if (c == ':')
                {
                    string text = ReadUntilWhitespace();
                    var type = TokenType.Label;

                    // Strip the leading colon. ':1A' defines a label named '1A', while ':1A:'
                    // refers to it, matching the ':X' and ':X:' forms ConvertToText prints.
                    string name = text.Substring(1);
                    if (name != "" && name.EndsWith(":"))
                    {
                        type = TokenType.LabelReference;
                        name = name.Substring(0, name.Length - 1);
                    }

                    return new Token { StringValue = name, IntValue = -1, TokenType = type };
                }

                // Decimal as printed for 0x82 operands, including negatives. TryParse also accepts
                // 0x-prefixed hex here.
                if ((c >= '0' && c <= '9') || c == '-')
                {
                    string text = ReadUntilWhitespace();
                    int val = 0;
                    if (IntUtil.TryParse(text, out val))
                        return new Token { StringValue = text, IntValue = val, TokenType = TokenType.Int };
                    else
                        return new Token { StringValue = text, IntValue = val, TokenType = TokenType.Invalid };
                }

                if (c == '\\')
                {
                    string text = ReadUntilWhitespace();
                    int val = 0;
                    // '\x4F' is rewritten as '0x4F' for TryParse, giving 0x4F. Longer digit runs
                    // also parse, but ConvertToBytes keeps only the low byte.
                    if (text.Length >= 3 && text[1] == 'x' && IntUtil.TryParse("0x" + text.Substring(2), out val))
                        return new Token { StringValue = text, IntValue = val, TokenType = TokenType.Byte };
                    else
                        return new Token { StringValue = text, IntValue = val, TokenType = TokenType.Invalid };
                }

                if (c == 'v')
                {
                    string text = ReadUntilWhitespace();
                    int val = 0;
                    // The suffix after 'var' is parsed as hex, so 'var1A2' gives 0x1A2 and 'var05'
                    // gives 5.
                    if (text.StartsWith("var") && text.Length >= 4 && IntUtil.TryParse("0x" + text.Substring(3), out val))
                        return new Token { StringValue = text, IntValue = val, TokenType = TokenType.Variable };
                    else
                        return new Token { StringValue = text, IntValue = val, TokenType = TokenType.Invalid };
                }

                // Anything else is read up to the next whitespace and marked Invalid.
                return new Token { StringValue = ReadUntilWhitespace(), IntValue = -1, TokenType = TokenType.Invalid };
            }

            string ReadUntilWhitespace()
            {
                StringBuilder sb = new StringBuilder();
                int c = tr.Peek();
                // At end of input Peek gives -1, which is not whitespace, so the loop enters once
                // more and stops on the -1 from Read.
                while (!IsWhiteSpace(c))
                {
                    c = tr.Read();
                    if (c == -1)
                        break;
                    sb.Append((char)c);
                    c = tr.Peek();
                }
                return sb.ToString();
            }

            string ReadQuotedString()
            {
                var sb = new StringBuilder();
                // Consume the opening quote that ReadToken peeked.
                tr.Read();
                int c = tr.Peek();

                // A string ends at an unescaped quote, a line break or end of input. An escaped
                // quote was already consumed by Read below, so it never reaches this test.
                while (c != '"' && c != -1 && c != '\r' && c != '\n')
                {
                    c = tr.Read();

                    if (c == '\\')
                    {
                        c = tr.Read();
                        // Cases without an assignment, and any character not listed, keep the
                        // escaped character itself, so \" yields a quote that does not end the
                        // string, and \s yields a plain s.
                        switch (c)
                        {
                            case '0': c = '\0'; break;
                            case '\\': break;
                            case 'r': c = '\r'; break;
                            case 'n': c = '\n'; break;
                            case 'S':
                            case 's': break;
                            case 't': c = '\t'; break;
                            case 'x':
                                int digit1 = tr.Read();
                                int digit2 = tr.Read();
                                // TryParse sets the output to 0 first and overwrites it only on
                                // success, so invalid hex digits give a NUL character.
                                IntUtil.TryParse("0x" + (char)digit1 + (char)digit2, out c);
                                break;
                        }
                    }
                    sb.Append((char)c);
                    c = tr.Peek();
                }

                // Consume the terminator: the closing quote, or the line break that cut the string
                // short. At end of input Read just returns -1.
                tr.Read();

                return sb.ToString();
            }
        }

        /// <summary>
        /// Encoding used by ConvertToBytes to turn string operands into bytes.
        /// </summary>
        static Encoding shiftJis = Encoding.GetEncoding("shift-jis");
        static Dictionary<int, string> instructions = GetInstructions();
        /// <summary>
        /// Name-to-code map for TokenReader, built from its own copy of the table.
        /// </summary>
        static Dictionary<string, int> instructionsInverse = Extensions.Inverse(GetInstructions());
        /// <summary>
        /// Operand tags: 0x22 variable (2 bytes), 0x88 string (length byte plus text), 0x82 integer
        /// (4 bytes), 0x92 label reference (4 bytes). Both byte walkers test these before the
        /// instruction table.
        /// </summary>
        static HashSet<int> specials = new HashSet<int> { 0x22, 0x88, 0x82, 0x92 };

        public string ConvertToText(byte[] bytes)
        {
            HashSet<int> labels = FindLabels(bytes);

            MemoryStream ms = new MemoryStream(bytes);
            BinaryReader br = new BinaryReader(ms);
            StringBuilder sb = new StringBuilder();

            // inMid is set once an instruction is on the current line, so the next instruction
            // breaks the line first. inRightSide means something is already on the line, so the
            // next item gets a leading space. A label line resets both.
            bool inMid = false;
            bool inRightSide = false;
            int forcedCountdown = 0;

            while (ms.Position < ms.Length)
            {
                // Only offsets where a step starts are checked, so a target that falls inside an
                // operand gets no label line.
                if (labels.Contains((int)ms.Position))
                {
                    sb.AppendLine();
                    sb.AppendLine(":" + ms.Position.ToString("X"));
                    inMid = false;
                    inRightSide = false;
                }
                // forcedCountdown counts down before each byte is read. After @SET sets it to 3, the
                // next 2 bytes are forced to be operands. After @IF/@ELSEIF/@WHILE sets it to 4, the
                // next 3 bytes are forced. Bytes consumed inside an operand do not count.
                if (forcedCountdown > 0)
                {
                    forcedCountdown--;
                }
                byte code = br.ReadByte();

                // While forcedCountdown is active, a byte that is not a tag is still printed here as
                // raw bytes, even if it matches an instruction code.
                if (specials.Contains(code) || forcedCountdown > 0)
                {
                    if (inRightSide)
                        sb.Append(" ");

                    switch (code)
                    {
                        case 0x88:
                            string s = ReadString(br);
                            sb.Append(QuoteString(s));
                            break;
                        case 0x22:
                            // At least two hex digits: 0x05 prints var05, and 0x1A2 prints var1A2.
                            sb.Append("var" + br.ReadUInt16BigEndian().ToString("X2"));
                            break;
                        case 0x82:
                            // Printed in decimal, which TokenReader reads back as an Int token.
                            sb.Append(br.ReadInt32BigEndian());
                            break;
                        case 0x92:
                            int index = br.ReadInt32BigEndian();
                            // The target offset in hex, so 0x1A0 prints :1A0:, matching the label
                            // line printed at that offset.
                            sb.Append(":" + index.ToString("X") + ":");
                            break;
                        default:
                            // A forced operand without a tag takes its size from its first byte.
                            // Below 0x20 it is that byte alone, 0x20 to 0x7F and 0x84 take two
                            // more bytes, and every other value from 0x80 takes four more.
                            // FindLabels skips the same counts.
                            if (code < 0x20)
                            {
                                sb.Append("\\x" + code.ToString("X2"));
                            }
                            else if (code < 0x80 || code == 0x84)
                            {
                                sb.Append("\\x" + code.ToString("X2"));
                                code = br.ReadByte();
                                sb.Append(" \\x" + code.ToString("X2"));
                                code = br.ReadByte();
                                sb.Append(" \\x" + code.ToString("X2"));
                            }
                            else
                            {
                                sb.Append("\\x" + code.ToString("X2"));
                                code = br.ReadByte();
                                sb.Append(" \\x" + code.ToString("X2"));
                                code = br.ReadByte();
                                sb.Append(" \\x" + code.ToString("X2"));
                                code = br.ReadByte();
                                sb.Append(" \\x" + code.ToString("X2"));
                                code = br.ReadByte();
                                sb.Append(" \\x" + code.ToString("X2"));
                            }
                            break;
                    }

                    inRightSide = true;
                }
                else if (instructions.ContainsKey(code) && forcedCountdown == 0)
                {
                    // A previous instruction is on this line, so start a new one.
                    if (inMid)
                    {
                        sb.AppendLine();
                        inRightSide = false;
                    }

                    // spacer for prefix
                    if (inRightSide)
                        sb.Append(" ");

                    // gets the prefix
                    var ins = instructions[code];
                    sb.Append(ins);

                    inRightSide = true;

                    inMid = true;

                    // Example: bytes 0A 22 00 05 82 00 00 00 07 print @SET var05 7. The countdown
                    // goes 3 to 2 before 22 and 1 before 82, so both are forced, and it reaches 0
                    // for the byte after them.
                    if (ins == "@SET")
                    {
                        forcedCountdown = 3;
                    }
                    else if (ins == "@IF" || ins == "@ELSEIF" || ins == "@WHILE")
                    {
                        forcedCountdown = 4;
                    }
                }
                else
                {
                    // A byte that is neither a tag, a forced operand nor a known code prints as
                    // \xNN and stays on the current line.
                    if (inRightSide)
                        sb.Append(" ");

                    sb.Append("\\x" + code.ToString("X2"));

                    inRightSide = true;
                }
            }

            sb.AppendLine();
            return sb.ToString();
        }

        /// <summary>
        /// Writes each token as bytes in order, then patches label references. A reference writes
        /// the 0x92 tag and a 4-byte zero placeholder and remembers where the placeholder sits,
        /// while a definition records the current output offset under its name. A reference to a
        /// name that is never defined keeps the zero, and a name defined twice makes Dictionary.Add
        /// throw.
        /// </summary>
        public byte[] ConvertToBytes(string text)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);

            Dictionary<string, int> labels = new Dictionary<string, int>();
            Dictionary<int, string> labelsToRef = new Dictionary<int, string>();

            var tr = new TokenReader(text);

            while (true)
            {
                Token token = tr.ReadToken();
                if (token == null)
                    break;

                if (token.TokenType == TokenType.QuotedString)
                {
                    var bytes = shiftJis.GetBytes(token.StringValue);

                    bw.Write((byte)0x88);
                    // The length prefix is a single byte, paired with the one-byte length read in
                    // ReadString.
                    bw.Write((byte)bytes.Length);
                    bw.Write(bytes);
                }
                else if (token.TokenType == TokenType.Keyword)
                {
                    // Writes only the code byte, since its operands follow as separate tokens.
                    bw.Write((byte)token.IntValue);
                }
                else if (token.TokenType == TokenType.Int)
                {
                    bw.Write((byte)0x82);
                    // Four bytes passed through EndianSwap, paired with the ReadInt32BigEndian
                    // read in ConvertToText.
                    bw.Write(token.IntValue.EndianSwap());
                }
                else if (token.TokenType == TokenType.Byte)
                {
                    // Raw byte: only the low 8 bits of the parsed value are kept.
                    bw.Write((byte)token.IntValue);
                }
                else if (token.TokenType == TokenType.Variable)
                {
                    bw.Write((byte)0x22);
                    // High byte first, so var1A2 writes 22 01 A2, which ReadUInt16BigEndian reads
                    // back as 0x1A2.
                    bw.Write((byte)(((token.IntValue & 0xFF00) >> 8)));
                    bw.Write((byte)((token.IntValue & 0xFF)));
                }
                else if (token.TokenType == TokenType.Label)
                {
                    // A label takes up no bytes; it names the offset of whatever is written next.
                    labels.Add(token.StringValue, (int)ms.Position);
                }
                else if (token.TokenType == TokenType.LabelReference)
                {
                    bw.Write((byte)0x92);
                    // The key is the offset right after the tag, where the 4-byte placeholder
                    // goes.
                    labelsToRef.Add((int)ms.Position, token.StringValue);

                    bw.Write(0);
                }
            }

            // Second pass: seek back to each placeholder and overwrite it with the recorded
            // offset, so references may point forward to labels defined later in the text. Names
            // are matched only as text, so a label ':1A0' that now sits at offset 0x40 makes every
            // ':1A0:' reference write 0x40.
            foreach (var pair in labelsToRef)
            {
                int addr = pair.Key;
                string name = pair.Value;

                ms.Position = addr;
                if (labels.ContainsKey(name))
                {
                    int pos = labels[name];
                    bw.Write(pos.EndianSwap());
                }
            }

            // ToArray returns the whole buffer regardless of the Position left by patching.
            return ms.ToArray();
        }

        /// <summary>
        /// Reads one length byte, then that many bytes decoded by Extensions.ReadString. FindLabels
        /// calls it only to advance the stream.
        /// </summary>
        string ReadString(BinaryReader br)
        {
            int length = br.ReadByte();
            return Extensions.ReadString(br, length);
        }

        /// <summary>
        /// Wraps the escaped text in quotes for ConvertToText, and ReadQuotedString undoes each
        /// escape.
        /// </summary>
        public static string QuoteString(string text)
        {
            return "\"" + EscapeString(text, true) + "\"";
        }

        public static string EscapeString(string text)
        {
            return EscapeString(text, false);
        }

        /// <summary>
        /// Control characters become \0, \r, \n, \t or \xNN with two uppercase hex digits, the
        /// forms ReadQuotedString decodes. A quote or backslash gets a backslash in front, so it
        /// neither ends the string nor starts an escape.
        /// </summary>
        public static string EscapeString(string text, bool insideQuote)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in text)
            {
                if (c < 0x20)
                {
                    switch (c)
                    {
                        case '\0': sb.Append(@"\0"); break;
                        case '\r': sb.Append(@"\r"); break;
                        case '\n': sb.Append(@"\n"); break;
                        case '\t': sb.Append(@"\t"); break;
                        default: sb.Append(@"\x" + ((int)c).ToString("X2")); break;
                    }
                }
                else
                {
                    switch (c)
                    {
                        case '\"': sb.Append("\\\""); break;
                        case '\\': sb.Append(@"\\"); break;
                        default: sb.Append(c); break;
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Code-to-name table for both directions. Because it is called twice, instructions and
        /// instructionsInverse hold separate copies. Of the tag values in specials, only 0x22 also
        /// appears here.
        /// </summary>
        private static Dictionary<int, string> GetInstructions()
        {
            return new Dictionary<int, string> {
                    { 0x00, "@NON" },
                    { 0x02, "@TEXT" },
                    { 0x03, "@NAME" },
                    { 0x05, "@CR" },
                    { 0x07, "@SELECT" },
                    { 0x0A, "@SET" },
                    { 0x0B, "@ADD" },
                    { 0x0C, "@SUB" },
                    { 0x0D, "@MUL" },
                    { 0x0E, "@DIV" },
                    { 0x0F, "@MOD" },
                    { 0x11, "@CALC" },
                    { 0x15, "@GOTO" },
                    { 0x16, "@GOSUB" },
                    { 0x17, "@RETURN" },
                    { 0x18, "@SIL_GOTO" },
                    { 0x1A, "@IF" },
                    { 0x1C, "@ELSEIF" },
                    { 0x20, "@LOOP" },
                    { 0x22, "@WHILE" },
                    { 0x24, "@NEXT" },
                    { 0x25, "@BREAK" },
                    { 0x26, "@CONTINUE" },
                    { 0x2A, "@WAIT" },
                    { 0x2B, "@RUN" },
                    { 0x2E, "@RANDOM" },
                    { 0x30, "@LIMIT" },
                    { 0x32, "@NUMBER" },
                    { 0x33, "@NUMRAND" },
                    { 0x34, "@NUMORDER" },
                    { 0x3C, "@POPUP" },
                    { 0x41, "@BGMP" },
                    { 0x42, "@BGMS" },
                    { 0x45, "@SE" },
                    { 0x49, "@MOVIE" },
                    { 0x46, "@SES" },
                    { 0x4C, "@BGSET" },
                    { 0x4D, "@BGSETO" },
                    { 0x4F, "@BGBACK" },
                    { 0x52, "@CHSET" },
                    { 0x53, "@CHSETO" },
                    { 0x56, "@CHCLS" },
                    { 0x57, "@CHCLSO" },
                    { 0x5A, "@SPSET" },
                    { 0x5B, "@SPSETO" },
                    { 0x5E, "@SPCLS" },
                    { 0x5F, "@SPCLSO" },
                    { 0x62, "@SPPOS" },
                    { 0x63, "@SPPOSO" },
                    { 0x66, "@SPMOVE" },
                    { 0x67, "@SPMOVEO" },
                    { 0x6B, "@SCREFF" },
                    { 0x6E, "@EVNT" },
                    { 0x70, "@EVNTRND" },
                    { 0x72, "@EVNTSET" },
                    { 0x78, "@EXIT" },
                    { 0x7A, "@GOTITLE" },
                    { 0x8a, "@DUNNEXTBG" },
                    { 0x8b, "@DUNTAKE" },
                    { 0x8c, "@DUNBATTLE" },
                    { 0x8d, "@DUNRETREAT" },
                    { 0x94, "@DUNSORTIEADD" },
                    { 0x95, "@DUNUNITAPPEAR" },
                    { 0x96, "@DUNSORTIECANCEL" },
                    { 0x97, "@DUNFSEVNTSET" },
                    { 0x98, "@DUNCELESADD" },
                    { 0x99, "@DUNCELESRATE" },
                    { 0x9A, "@DUNORNAMENTCANCEL" },
                    { 0x9E, "@CELESLIFEMAX" },
                    { 0x9F, "@CELESLIFENOW" },
                    { 0xA0, "@CELESLIFEADD" },
                    { 0xA1, "@CELESMAGICMAX" },
                    { 0xA2, "@CELESMAGICNOW" },
                    { 0xA3, "@CELESMAGICADD" },
                    { 0xA4, "@CELESSTATUS" },
                    { 0xA5, "@CELESFETTLE" },
                    { 0xA6, "@CELESFETTLEADD" },
                    { 0x9c, "@CELESLIFERATE" },
                    { 0x9d, "@CELESMAGICRATE" },
                    { 0xA8, "@SKILLLEVEL" },
                    { 0xA9, "@SKILLPROF" },
                    { 0xAA, "@SKILLGET" },
                    { 0xB2, "@ITEMGET" },
                    { 0xB3, "@ITEMIS" },
                    { 0xB4, "@FURNIGET" },
                    { 0xB5, "@FURNIIS" },
                    { 0xB6, "@ITEMBUY" },
                    { 0xB7, "@FURNICOUNT" },
                    { 0xB8, "@FURNIPOINT" },
                    { 0xB9, "@FURNIARTICLE" },
                    { 0xBC, "@DUNPRODUCESET" },
                    { 0xBD, "@DUNPRODUCEALL" },
                    { 0xBE, "@DUNPRODUCEAUTO" },
                    { 0xBF, "@DUNPRODUCETO" },
                    { 0xC0, "@DUNPRODUCEFROM" },
                    { 0xDA, "@SKILLNEWRESET" },
                    { 0xDB, "@SKILLNEW" },
                    { 0xDC, "@ITEMNEWRESET" },
                    { 0xDD, "@ITEMNEW" },
                    { 0xDE, "@FURNINEWRESET" },
                    { 0xDF, "@FURNINEW" },
                    { 0xE4, "@OFFICEINFOON" },
                    { 0xE5, "@OFFICEINFOOFF" },
                    { 0xE6, "@TRAININGEFFSET" },
                    { 0xE7, "@TRAININGBGSET" },
                    { 0xE8, "@SDULECOUNTNAME" },
                    { 0xE9, "@SDULECOUNTNUM" },
                    { 0xEA, "@CALENDAR" },
                    { 0xEB, "@CELESVOICEA" },
                    { 0xEC, "@CELESVOICEB" },
                    { 0xED, "@CELESVOICEC" },
                    { 0xEE, "@MASTERMAGICRATE" },
                    { 0xEF, "@DEATHCOUNT" },
                    { 0xF0, "@SUCCEEDSAVE" },
                    { 0xF1, "@SUCCEEDLOAD" },
                    { 0xF2, "@HEROICSAVE" },
                    { 0xF3, "@CELESDIRECT" },
                    { 0xF4, "@TRAININGEFFCHANGE" },
                    { 0xF5, "@TRAININGJUDGE" },
                    { 0xF6, "@HEROICTAKERESET" },
            };
        }
    }

    public static class IntUtil
    {
        /// <summary>
        /// Parses an optional '-', then either a 0x prefix or a trailing h for hex, otherwise
        /// decimal. Hex digits must be 0-9 or uppercase A-F, with at most eight of them. On any
        /// failure the output stays 0.
        /// </summary>
        public static unsafe bool TryParse(string stringValue, out int outputIntValue)
        {
            outputIntValue = 0;
            fixed (char* s = stringValue)
            {
                char* p = s;
                bool isHex = false;
                bool isNegative = false;
                int numCharsToConvert = stringValue.Length;

                if (*p == '-')
                {
                    isNegative = true;
                    p++;
                    --numCharsToConvert;
                }

                if (numCharsToConvert >= 2 && *p == '0' && *(p + 1) == 'x')
                {
                    p += 2;
                    numCharsToConvert -= 2;
                    isHex = true;
                }

                // A trailing h also marks hex, but only when the first digit is not 0-9: 'Fh'
                // gives 15, while '1Fh' fails.
                if (p[numCharsToConvert - 1] == 'h')
                {
                    --numCharsToConvert;
                    isHex = true;

                    if (*p >= '0' && *p <= '9')
                    {
                        return false;
                    }
                }

                // Catches '-', '0x' and 'h' when no digits are left.
                if (numCharsToConvert <= 0)
                    return false;

                int value = 0;

                if (isHex)
                {
                    if (numCharsToConvert > 8)
                    {
                        return false;
                    }

                    do
                    {
                        int valueToAdd = *p - '0';
                        // These are offsets from '0': 0 to 9 are digits and 0x11 to 0x16 are 'A'
                        // to 'F', so lowercase letters and other characters fail. Subtracting 7
                        // maps 'A' (17) to 10, so '1F' gives 0x1F = 31.
                        if (valueToAdd < 0 || (valueToAdd > 9 && valueToAdd < 0x11) || valueToAdd > 0x16)
                        {
                            return false;
                        }

                        if (valueToAdd > 9)
                            valueToAdd -= 7;

                        value = value << 4;
                        value += valueToAdd;
                        p++;
                    } while (--numCharsToConvert > 0);
                }
                else
                {
                    do
                    {
                        int valueToAdd = *p - '0';
                        if (valueToAdd < 0 || valueToAdd > 9)
                        {
                            return false;
                        }

                        // '-12' accumulates as 12 here and is negated below.
                        value *= 10;
                        value += valueToAdd;
                        p++;
                    } while (--numCharsToConvert > 0);
                }

                if (isNegative)
                {
                    value = -value;
                }

                outputIntValue = value;
                return true;
            }
        }
    }
}
