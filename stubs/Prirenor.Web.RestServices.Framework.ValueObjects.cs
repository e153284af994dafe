// Stand-in for the missing product library Prirenor.Web.RestServices.Framework.ValueObjects: the
// binary results (files, images) that REST handlers hand back to the controllers.
namespace Prirenor.Web.RestServices.Framework.ValueObjects
{
    /// <summary>A binary result: its bytes.</summary>
    public partial class AbstractBinaryStream
    {
        public AbstractBinaryStream()
        {
        }

        public AbstractBinaryStream(byte[] content)
        {
            Content = content;
        }

        public byte[] Content { get; set; }
    }

    /// <summary>An image result: its bytes.</summary>
    public partial class ImageStream : AbstractBinaryStream
    {
        public ImageStream()
        {
        }

        public ImageStream(byte[] content) : base(content)
        {
        }
    }
}
