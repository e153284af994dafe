// Stand-in for the missing product library Prirenor.Metadata.Organization: organization metadata
// (user groups). Plain value object.
using System;
using System.Collections.Generic;

namespace Prirenor.Metadata.Organization
{
    public partial class UserGroup
    {
        public Guid? Id { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public bool IsAdhoc { get; set; }
        public List<int> Users { get; set; } = new List<int>();
    }
}
