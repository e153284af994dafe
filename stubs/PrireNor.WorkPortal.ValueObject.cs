// Stand-in for the missing product library PrireNor.WorkPortal.ValueObject: the work portal's value
// objects (a folder of the portal's trees, a query/report folder with the last period its cases are of).
namespace PrireNor.WorkPortal.ValueObject
{
    /// <summary>A node of a work-portal folder tree.</summary>
    public partial interface IWPFolder
    {
        int getId();

        string getName();

        /// <summary>The id of the node's parent in its tree; -1 for a root node.</summary>
        int getParentId();
    }

    /// <summary>
    /// A query (smart) folder of the work portal: its id, name, process and filter, and the last period
    /// (Months and Days before now; none when both are 0) that its cases were created in.
    /// </summary>
    public partial class WPQueryTO : IWPFolder
    {
        public WPQueryTO(int id, string name, int idWfClass, string filter)
        {
            Id = id;
            Name = name;
            IdWfClass = idWfClass;
            Filter = filter;
        }

        public int Id { get; }
        public string Name { get; set; }
        public int IdWfClass { get; set; }
        public string Filter { get; set; }
        public int Months { get; set; }
        public int Days { get; set; }

        public int getId() => Id;

        public string getName() => Name;

        public int getParentId() => -1;
    }
}
