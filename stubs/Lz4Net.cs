// Stand-in for the missing library Lz4Net: LZ4 compression of byte arrays, handed on to K4os.Compression.LZ4.
// The format: the uncompressed length (4 bytes, little-endian) followed by one LZ4 block.
using System;
using K4os.Compression.LZ4;

namespace Lz4Net
{
    public static partial class Lz4
    {
        public static byte[] CompressBytes(byte[] data)
        {
            var target = new byte[LZ4Codec.MaximumOutputSize(data.Length)];
            var length = LZ4Codec.Encode(data, 0, data.Length, target, 0, target.Length);
            var result = new byte[4 + length];
            BitConverter.GetBytes(data.Length).CopyTo(result, 0);
            Array.Copy(target, 0, result, 4, length);
            return result;
        }

        public static byte[] DecompressBytes(byte[] data)
        {
            if (data == null || data.Length < 4)
            {
                throw new ArgumentException("Not LZ4 data: too short.");
            }
            var size = BitConverter.ToInt32(data, 0);
            var result = new byte[size];
            var decoded = LZ4Codec.Decode(data, 4, data.Length - 4, result, 0, size);
            if (decoded != size)
            {
                throw new ArgumentException("Not LZ4 data: the block does not decode to its length.");
            }
            return result;
        }
    }
}
