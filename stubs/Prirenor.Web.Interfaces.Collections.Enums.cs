// Stand-in for the missing product library Prirenor.Web.Interfaces.Collections (file named .Enums:
// PrireNor.Web.Interfaces.Collections.cs differs only in case): the kinds of a user's collection.
namespace Prirenor.Web.Interfaces.Collections
{
    /// <summary>An entity collection (instances linked to the user's stakeholder instance) or a
    /// virtual collection (instances given by a condition).</summary>
    public enum CollectionType
    {
        Entity = 0,
        Virtual = 1
    }
}
