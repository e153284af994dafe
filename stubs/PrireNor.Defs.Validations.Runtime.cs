// Stand-in for the missing product library PrireNor.Defs.Validations.Runtime: the namespace the project's files import; the types it
// holds join here as their callers are brought into the build.
namespace PrireNor.Defs.Validations.Runtime
{
    /// <summary>Names this namespace for the files that import it (no type of it is used yet).</summary>
    internal static partial class ODataNamespaceMarker
    {
    }
}

namespace PrireNor.Defs.Validations.Runtime
{
    using System.Collections.Generic;

    /// <summary>Validation messages by key.</summary>
    public partial class MessagesDictionary : Dictionary<string, string>
    {
    }

    /// <summary>The messages of a validation run on a form.</summary>
    public partial class RuntimeValidation
    {
        public MessagesDictionary Messages { get; set; } = new MessagesDictionary();
    }
}
