// Stand-in for the missing product library Prirenor.Metadata.Assembly: the assemblies registered in the
// metadata and their classes.
using System;

namespace Prirenor.Metadata.Assembly
{
    public partial class Assembly
    {
        public Guid Id { get; set; }

        public string DisplayName { get; set; }

        /// <summary>The assembly's name, as Type.GetType takes it.</summary>
        public string Name { get; set; }
    }

    public partial class AssemblyClass
    {
        public Guid Id { get; set; }

        /// <summary>The id of the class's Assembly.</summary>
        public Guid? ParentId { get; set; }

        public string DisplayName { get; set; }

        /// <summary>The class's full name.</summary>
        public string ClassName { get; set; }
    }
}
