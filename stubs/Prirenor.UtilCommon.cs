// Stand-in for the missing product library Prirenor.UtilCommon: common utilities (argument and
// state checks).
using System;

namespace Prirenor.UtilCommon
{
    public static partial class Check
    {
        /// <summary>Throws when the condition does not hold.</summary>
        public static void IsTrue(bool condition, string message = null)
        {
            if (!condition)
            {
                throw new ArgumentException(message ?? "The checked condition is false.");
            }
        }
    }
}

namespace Prirenor.UtilCommon
{
    public static partial class StringConversionExtensions
    {
        /// <summary>"true"/"false" (any case, or 1/0) as a bool; null for anything else.</summary>
        public static bool? NullToNullableBool(this string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }
            bool result;
            if (bool.TryParse(value.Trim(), out result))
            {
                return result;
            }
            var trimmed = value.Trim();
            return trimmed == "1" ? true : trimmed == "0" ? (bool?)false : null;
        }
    }
}

namespace Prirenor.UtilCommon
{
    public partial class UtilCommons
    {
        /// <summary>Image formats (the subtype of their image/* media type).</summary>
        public enum ImageType
        {
            png,
            jpeg,
            gif,
            bmp,
            svg,
            icon
        }

        /// <summary>The image type of a file name's extension (png when unknown).</summary>
        public static ImageType GetImageType(string fileName)
        {
            switch ((System.IO.Path.GetExtension(fileName ?? string.Empty) ?? string.Empty).ToLowerInvariant())
            {
                case ".jpg": case ".jpeg": return ImageType.jpeg;
                case ".gif": return ImageType.gif;
                case ".bmp": return ImageType.bmp;
                case ".svg": return ImageType.svg;
                case ".ico": return ImageType.icon;
                default: return ImageType.png;
            }
        }
    }
}

namespace Prirenor.UtilCommon
{
    using System;

    public partial class UtilCommons
    {
        /// <summary>True for null, DBNull and empty text.</summary>
        public static bool IsNull(object value) => value == null || value is DBNull || (value is string s && s.Length == 0);

        /// <summary>The bytes of a signed-byte array.</summary>
        public static byte[] ArrayConvertToByte(sbyte[] values)
        {
            if (values == null)
            {
                return null;
            }

            var bytes = new byte[values.Length];
            Buffer.BlockCopy(values, 0, bytes, 0, values.Length);
            return bytes;
        }
    }

    /// <summary>The SOA logger of a request (its error logger and its flag).</summary>
    public partial class CSOALogger
    {
        private static readonly CSOALogger Instance = new CSOALogger();

        public static CSOALogger getSOALogger() => Instance;

        public System.Collections.Generic.List<string> ErrorLogger { get; } = new System.Collections.Generic.List<string>();

        public int FlagSOA { get; set; }
    }
}
