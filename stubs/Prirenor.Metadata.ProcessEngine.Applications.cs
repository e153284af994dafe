// Stand-in for the missing product library Prirenor.Metadata.ProcessEngine.Applications: the
// categories that group processes inside an application. Plain value object.
using System;

namespace Prirenor.Metadata.ProcessEngine.Applications
{
    public partial class Category
    {
        public Guid? Id { get; set; }
        public int IdCategory { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public int IdApplication { get; set; }
    }
}
