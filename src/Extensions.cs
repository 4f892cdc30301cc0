using System.Buffers.Binary;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace WizardsClimberDecrypt
{
    static class Extensions
    {
        public static Dictionary<string, int> Inverse(Dictionary<int, string> map)
        {
            Dictionary<string, int> inverse = new Dictionary<string, int>();
            foreach (var pair in map)
            {
                inverse.Add(pair.Value, pair.Key);
            }
            return inverse;
        }

        /// <summary>
        /// Reads exactly length bytes and decodes them as Shift-JIS. Every byte is kept, NUL
        /// included.
        /// </summary>
        public static string ReadString(BinaryReader br, int length)
        {
            return Encoding.GetEncoding("shift-jis").GetString(br.ReadBytes(length));
        }

        public static int ReadInt32BigEndian(this BinaryReader br)
        {
            return BinaryPrimitives.ReverseEndianness(br.ReadInt32());
        }

        public static ushort ReadUInt16BigEndian(this BinaryReader br)
        {
            return BinaryPrimitives.ReverseEndianness(br.ReadUInt16());
        }

        /// <summary>
        /// Reverses the four bytes, so BinaryWriter's little-endian write puts out big-endian.
        /// </summary>
        public static int EndianSwap(this int value)
        {
            return BinaryPrimitives.ReverseEndianness(value);
        }
    }
}
