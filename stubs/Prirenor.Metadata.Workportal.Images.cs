// Stand-in for the missing product library Prirenor.Metadata.Workportal.Images: the images of the
// work portal (an image's data, as the icons refer to it).
using System;

namespace Prirenor.Metadata.Workportal.Images
{
    public partial class PortalImage
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Base64 { get; set; }
    }
}
