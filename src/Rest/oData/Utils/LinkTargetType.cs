/*
 * Says whether a link points at a single entity or a collection.
 */
namespace PrivaTo.Rest.oData.Utils
{
    public enum LinkTargetType
    {
        Entity,
        Collection
    }
}
