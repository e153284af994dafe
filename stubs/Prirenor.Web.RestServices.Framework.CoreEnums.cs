// Stand-in for the missing product library Prirenor.Web.RestServices.Framework.CoreEnums: the kinds of
// node of the REST framework's trees.
namespace Prirenor.Web.RestServices.Framework.CoreEnums
{
    public enum NodeType
    {
        Root,
        Node,
        Leaf
    }
}
