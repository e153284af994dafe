// Stand-in for the missing product library PrireNor.Commons.QRCode: a QR code generator (byte mode,
// error correction level M, versions 1 to 10, up to 213 bytes of text) that returns a PNG image as
// base64 text.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Prirenor.Injection.Attributes;

namespace PrireNor.Commons.QRCode
{
    public partial interface IQRCodeGenerator
    {
        /// <summary>A PNG image (base64) of the QR code of the text.</summary>
        string GenerateQRCodeAsBase64String(string text);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class QRCodeGenerator : IQRCodeGenerator
    {
        public string GenerateQRCodeAsBase64String(string text)
        {
            var modules = QrEncoder.Encode(Encoding.UTF8.GetBytes(text ?? string.Empty));
            return Convert.ToBase64String(QrEncoder.ToPng(modules, 4, 4));
        }
    }

    /// <summary>The QR encoder (ISO/IEC 18004), level M, mask 0.</summary>
    public static class QrEncoder
    {
        // Per version 1..10 at level M: error-correction codewords per block, blocks of group 1 (data length), blocks of group 2 (data length + 1).
        private static readonly int[] EcPerBlock = { 0, 10, 16, 26, 18, 24, 16, 18, 22, 22, 26 };
        private static readonly int[] Group1Blocks = { 0, 1, 1, 1, 2, 2, 4, 4, 2, 3, 4 };
        private static readonly int[] Group1Data = { 0, 16, 28, 44, 32, 43, 27, 31, 38, 36, 43 };
        private static readonly int[] Group2Blocks = { 0, 0, 0, 0, 0, 0, 0, 0, 2, 2, 1 };
        private static readonly int[][] Alignment =
        {
            new int[0], new int[0], new[] { 6, 18 }, new[] { 6, 22 }, new[] { 6, 26 }, new[] { 6, 30 }, new[] { 6, 34 },
            new[] { 6, 22, 38 }, new[] { 6, 24, 42 }, new[] { 6, 26, 46 }, new[] { 6, 28, 50 }
        };

        private static int DataCapacity(int version) => Group1Blocks[version] * Group1Data[version] + Group2Blocks[version] * (Group1Data[version] + 1);

        /// <summary>The dark (true) and light modules of the symbol, [row, column].</summary>
        public static bool[,] Encode(byte[] data)
        {
            int version = 1;
            while (version <= 10 && 4 + (version < 10 ? 8 : 16) + data.Length * 8 > DataCapacity(version) * 8)
            {
                version++;
            }
            if (version > 10)
            {
                throw new ArgumentException("The text is too long for a QR code of version 10 (at most 213 bytes).");
            }

            // Bit stream: byte mode, count, data, terminator, padding.
            var bits = new List<bool>();
            Action<int, int> append = (value, length) => { for (var i = length - 1; i >= 0; i--) bits.Add(((value >> i) & 1) != 0); };
            append(4, 4);
            append(data.Length, version < 10 ? 8 : 16);
            foreach (var b in data)
            {
                append(b, 8);
            }
            var capacityBits = DataCapacity(version) * 8;
            append(0, Math.Min(4, capacityBits - bits.Count));
            append(0, (8 - bits.Count % 8) % 8);
            for (var pad = 0xEC; bits.Count < capacityBits; pad ^= 0xEC ^ 0x11)
            {
                append(pad, 8);
            }
            var codewords = new byte[bits.Count / 8];
            for (var i = 0; i < bits.Count; i++)
            {
                if (bits[i])
                {
                    codewords[i >> 3] |= (byte)(0x80 >> (i & 7));
                }
            }

            // Blocks, error correction, interleaving.
            var ecLength = EcPerBlock[version];
            var divisor = RsDivisor(ecLength);
            var blocks = new List<byte[]>();
            var ecBlocks = new List<byte[]>();
            var offset = 0;
            var blockCount = Group1Blocks[version] + Group2Blocks[version];
            for (var i = 0; i < blockCount; i++)
            {
                var length = Group1Data[version] + (i < Group1Blocks[version] ? 0 : 1);
                var block = codewords.Skip(offset).Take(length).ToArray();
                offset += length;
                blocks.Add(block);
                ecBlocks.Add(RsRemainder(block, divisor));
            }
            var final = new List<byte>();
            for (var i = 0; i <= Group1Data[version]; i++)
            {
                foreach (var block in blocks)
                {
                    if (i < block.Length)
                    {
                        final.Add(block[i]);
                    }
                }
            }
            for (var i = 0; i < ecLength; i++)
            {
                foreach (var ec in ecBlocks)
                {
                    final.Add(ec[i]);
                }
            }

            var size = version * 4 + 17;
            var modules = new bool[size, size];
            var function = new bool[size, size];
            Action<int, int, bool> set = (x, y, dark) => { modules[y, x] = dark; function[y, x] = true; };

            for (var i = 0; i < size; i++)
            {
                set(6, i, i % 2 == 0);
                set(i, 6, i % 2 == 0);
            }
            foreach (var corner in new[] { new[] { 3, 3 }, new[] { size - 4, 3 }, new[] { 3, size - 4 } })
            {
                for (var dy = -4; dy <= 4; dy++)
                {
                    for (var dx = -4; dx <= 4; dx++)
                    {
                        int x = corner[0] + dx, y = corner[1] + dy;
                        if (x >= 0 && x < size && y >= 0 && y < size)
                        {
                            var dist = Math.Max(Math.Abs(dx), Math.Abs(dy));
                            set(x, y, dist != 2 && dist != 4);
                        }
                    }
                }
            }
            var positions = Alignment[version];
            for (var i = 0; i < positions.Length; i++)
            {
                for (var j = 0; j < positions.Length; j++)
                {
                    if ((i == 0 && j == 0) || (i == 0 && j == positions.Length - 1) || (i == positions.Length - 1 && j == 0))
                    {
                        continue;
                    }
                    for (var dy = -2; dy <= 2; dy++)
                    {
                        for (var dx = -2; dx <= 2; dx++)
                        {
                            set(positions[i] + dx, positions[j] + dy, Math.Max(Math.Abs(dx), Math.Abs(dy)) != 1);
                        }
                    }
                }
            }
            const int mask = 0;
            DrawFormat(set, size, mask);
            if (version >= 7)
            {
                var rem = version;
                for (var i = 0; i < 12; i++)
                {
                    rem = (rem << 1) ^ ((rem >> 11) * 0x1F25);
                }
                long versionBits = (long)version << 12 | (long)rem;
                for (var i = 0; i < 18; i++)
                {
                    var bit = ((versionBits >> i) & 1) != 0;
                    int a = size - 11 + i % 3, b = i / 3;
                    set(a, b, bit);
                    set(b, a, bit);
                }
            }

            // Data, in the two-column zigzag, then mask 0 ((x + y) even) on the data modules.
            var bitIndex = 0;
            var totalBits = final.Count * 8;
            for (var right = size - 1; right >= 1; right -= 2)
            {
                if (right == 6)
                {
                    right = 5;
                }
                for (var vert = 0; vert < size; vert++)
                {
                    for (var j = 0; j < 2; j++)
                    {
                        var x = right - j;
                        var upward = ((right + 1) & 2) == 0;
                        var y = upward ? size - 1 - vert : vert;
                        if (!function[y, x])
                        {
                            var dark = bitIndex < totalBits && ((final[bitIndex >> 3] >> (7 - (bitIndex & 7))) & 1) != 0;
                            bitIndex++;
                            modules[y, x] = dark ^ ((x + y) % 2 == 0);
                        }
                    }
                }
            }
            return modules;
        }

        private static void DrawFormat(Action<int, int, bool> set, int size, int mask)
        {
            var data = (0 << 3) | mask; // level M = 00
            var rem = data;
            for (var i = 0; i < 10; i++)
            {
                rem = (rem << 1) ^ ((rem >> 9) * 0x537);
            }
            var bits = ((data << 10) | rem) ^ 0x5412;
            Func<int, bool> bit = i => ((bits >> i) & 1) != 0;
            for (var i = 0; i <= 5; i++)
            {
                set(8, i, bit(i));
            }
            set(8, 7, bit(6));
            set(8, 8, bit(7));
            set(7, 8, bit(8));
            for (var i = 9; i < 15; i++)
            {
                set(14 - i, 8, bit(i));
            }
            for (var i = 0; i < 8; i++)
            {
                set(size - 1 - i, 8, bit(i));
            }
            for (var i = 8; i < 15; i++)
            {
                set(8, size - 15 + i, bit(i));
            }
            set(8, size - 8, true);
        }

        private static int Multiply(int x, int y)
        {
            var z = 0;
            for (var i = 7; i >= 0; i--)
            {
                z = (z << 1) ^ ((z >> 7) * 0x11D);
                z ^= ((y >> i) & 1) * x;
            }
            return z;
        }

        private static byte[] RsDivisor(int degree)
        {
            var result = new byte[degree];
            result[degree - 1] = 1;
            var root = 1;
            for (var i = 0; i < degree; i++)
            {
                for (var j = 0; j < result.Length; j++)
                {
                    result[j] = (byte)Multiply(result[j], root);
                    if (j + 1 < result.Length)
                    {
                        result[j] ^= result[j + 1];
                    }
                }
                root = Multiply(root, 0x02);
            }
            return result;
        }

        private static byte[] RsRemainder(byte[] data, byte[] divisor)
        {
            var result = new byte[divisor.Length];
            foreach (var b in data)
            {
                var factor = b ^ result[0];
                Array.Copy(result, 1, result, 0, result.Length - 1);
                result[result.Length - 1] = 0;
                for (var i = 0; i < result.Length; i++)
                {
                    result[i] ^= (byte)Multiply(divisor[i], factor);
                }
            }
            return result;
        }

        /// <summary>A greyscale PNG of the modules: scale pixels per module, border modules of quiet zone.</summary>
        public static byte[] ToPng(bool[,] modules, int scale, int border)
        {
            var size = modules.GetLength(0);
            var pixels = (size + 2 * border) * scale;
            var raw = new byte[pixels * (pixels + 1)];
            for (var py = 0; py < pixels; py++)
            {
                raw[py * (pixels + 1)] = 0;
                for (var px = 0; px < pixels; px++)
                {
                    int mx = px / scale - border, my = py / scale - border;
                    var dark = mx >= 0 && my >= 0 && mx < size && my < size && modules[my, mx];
                    raw[py * (pixels + 1) + 1 + px] = dark ? (byte)0 : (byte)255;
                }
            }
            using (var png = new MemoryStream())
            {
                png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
                var header = new byte[13];
                WriteInt(header, 0, pixels);
                WriteInt(header, 4, pixels);
                header[8] = 8; // bit depth
                header[9] = 0; // greyscale
                WriteChunk(png, "IHDR", header);
                WriteChunk(png, "IDAT", Zlib(raw));
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        private static byte[] Zlib(byte[] data)
        {
            using (var output = new MemoryStream())
            {
                output.WriteByte(0x78);
                output.WriteByte(0x01);
                using (var deflate = new DeflateStream(output, CompressionMode.Compress, true))
                {
                    deflate.Write(data, 0, data.Length);
                }
                uint a = 1, b = 0;
                foreach (var d in data)
                {
                    a = (a + d) % 65521;
                    b = (b + a) % 65521;
                }
                var adler = new byte[4];
                WriteInt(adler, 0, (int)((b << 16) | a));
                output.Write(adler, 0, 4);
                return output.ToArray();
            }
        }

        private static void WriteInt(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            var length = new byte[4];
            WriteInt(length, 0, data.Length);
            stream.Write(length, 0, 4);
            var typeBytes = Encoding.ASCII.GetBytes(type);
            stream.Write(typeBytes, 0, 4);
            stream.Write(data, 0, data.Length);
            var crc = 0xFFFFFFFFu;
            foreach (var b in typeBytes.Concat(data))
            {
                crc ^= b;
                for (var k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }
            var crcBytes = new byte[4];
            WriteInt(crcBytes, 0, (int)(crc ^ 0xFFFFFFFFu));
            stream.Write(crcBytes, 0, 4);
        }
    }
}
