// Stand-in for the missing product library PrireNor.Defs.Base: base value objects (an id with its
// display name, as the pickers list them).
namespace PrireNor.Defs.Base
{
    public partial class CIdName
    {
        public CIdName(int id, string name, string kind)
        {
            Id = id;
            Name = name;
            Kind = kind;
        }

        public int Id { get; }
        public string Name { get; }

        /// <summary>What the id is of (for example User or Group).</summary>
        public string Kind { get; }
    }
}
