// The namespaces of the oData models that the services import. No type of them is used by the
// services yet; each holds a marker so that the imports resolve.

namespace PrivaTo.Rest.oData.Models
{
    /// <summary>Names this namespace for the files that import it.</summary>
    internal static partial class ODataModelsNamespaceMarker
    {
    }
}

namespace PrivaTo.Rest.oData.Models.Adhoc
{
    /// <summary>Names this namespace for the files that import it.</summary>
    internal static partial class ODataModelsNamespaceMarker
    {
    }
}

namespace PrivaTo.Rest.oData.Models.Context
{
    /// <summary>Names this namespace for the files that import it.</summary>
    internal static partial class ODataModelsNamespaceMarker
    {
    }
}

namespace PrivaTo.Rest.oData.Models.Entity
{
    /// <summary>Names this namespace for the files that import it.</summary>
    internal static partial class ODataModelsNamespaceMarker
    {
    }
}

namespace PrivaTo.Rest.oData.Models.EntityAction
{
    /// <summary>Names this namespace for the files that import it.</summary>
    internal static partial class ODataModelsNamespaceMarker
    {
    }
}

namespace PrivaTo.Rest.oData.Models.Process
{
    /// <summary>Names this namespace for the files that import it.</summary>
    internal static partial class ODataModelsNamespaceMarker
    {
    }
}

namespace PrivaTo.Rest.oData.Models.Shortcut
{
    /// <summary>Names this namespace for the files that import it.</summary>
    internal static partial class ODataModelsNamespaceMarker
    {
    }
}

namespace PrivaTo.Rest.oData.Models.Stakeholder
{
    /// <summary>Names this namespace for the files that import it.</summary>
    internal static partial class ODataModelsNamespaceMarker
    {
    }
}

namespace PrivaTo.Rest.oData.Models.TemplateXPath
{
    /// <summary>Names this namespace for the files that import it.</summary>
    internal static partial class ODataModelsNamespaceMarker
    {
    }
}

namespace PrivaTo.Rest.oData.Models.v1
{
    /// <summary>Names this namespace for the files that import it.</summary>
    internal static partial class ODataModelsNamespaceMarker
    {
    }
}

namespace PrivaTo.Rest.oData.QueryHandler.Profiles.Composites
{
    /// <summary>Names this namespace for the files that import it.</summary>
    internal static partial class ODataModelsNamespaceMarker
    {
    }
}

namespace PrivaTo.Rest.oData.Services
{
    /// <summary>Names this namespace for the files that import it.</summary>
    internal static partial class ODataModelsNamespaceMarker
    {
    }
}
