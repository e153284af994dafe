// Stand-in for the missing product library PrireNor.WorkPortal.ValueObject.GraphicAnalysis: the
// nodes of the graphic analysis' date-range filter tree.
namespace PrireNor.WorkPortal.ValueObject.GraphicAnalysis
{
    using PrireNor.WorkPortal.ValueObject;

    public enum EWPDateRangeNodeType
    {
        ALL,
        YEAR,
        QUART,
        DATE
    }

    /// <summary>A date-range node: its id, its parent's id, its text, its value (the node id) and type.</summary>
    public partial class WPDateRangeFilterTO : IWPFolder
    {
        private readonly int _id;
        private readonly int _parentId;
        private readonly string _name;
        private readonly string _value;
        private readonly EWPDateRangeNodeType _type;
        private bool _selected;

        public WPDateRangeFilterTO(int id, int parentId, string name, string value, EWPDateRangeNodeType type, bool selected)
        {
            _id = id;
            _parentId = parentId;
            _name = name;
            _value = value;
            _type = type;
            _selected = selected;
        }

        public int getId() => _id;

        public int getParentId() => _parentId;

        public string getName() => _name;

        /// <summary>The node's value (year, year_Qn or year_Qn_Mm; empty for All).</summary>
        public string getNodeId() => _value;

        public EWPDateRangeNodeType getNodeType() => _type;

        public bool isSelected() => _selected;

        public void setSelected(bool selected)
        {
            _selected = selected;
        }
    }
}
