// Stand-in for the missing product library PrireNor.Web.Services.Rest.UserfieldsHandler.Facade: the
// custom user fields of the seed data ("userfields"): their dependencies and resource files per device.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrireNor.Web.Services.Rest.UserfieldsHandler.Model.ValueObject;
using Prirenor.Injection.Attributes;
using Prirenor.UtilCommon;
using Prirenor.Web.RestServices.Framework.ValueObjects;

namespace PrireNor.Web.Services.Rest.UserfieldsHandler.Facade
{
    public partial interface IUserfieldHandlerFacade
    {
        List<UserfieldDependency> GetUserfieldDependencies(Guid guidUserfield, string device);
        ImageStream GetUserfieldResource(Guid guidUserfield, string device, string resourcePath, out UtilCommons.ImageType type);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class UserfieldHandlerFacade : IUserfieldHandlerFacade
    {
        private static JObject Find(Guid guidUserfield)
        {
            var userfield = Stubs.SeedData.Array("userfields").OfType<JObject>()
                .FirstOrDefault(u => Guid.Parse((string)u["guid"]) == guidUserfield);
            if (userfield == null)
            {
                throw new KeyNotFoundException("The user field " + guidUserfield + " does not exist.");
            }
            return userfield;
        }

        private static JToken ByDevice(JObject map, string device)
        {
            return map?.Properties().FirstOrDefault(p => string.Equals(p.Name, device, StringComparison.OrdinalIgnoreCase))?.Value;
        }

        /// <summary>The dependencies of the user field for the device (none for a device it has none for).</summary>
        public List<UserfieldDependency> GetUserfieldDependencies(Guid guidUserfield, string device)
        {
            var userfield = Find(guidUserfield);
            var dependencies = ByDevice(userfield["dependencies"] as JObject, device) as JArray ?? new JArray();
            return dependencies.OfType<JObject>().Select(d =>
            {
                var definition = (JObject)d.DeepClone();
                definition["userfield"] = (string)userfield["name"];
                definition["device"] = device;
                return new UserfieldDependency { Name = (string)d["name"], Definition = definition.ToString(Formatting.None) };
            }).ToList();
        }

        public ImageStream GetUserfieldResource(Guid guidUserfield, string device, string resourcePath, out UtilCommons.ImageType type)
        {
            var resources = ByDevice(Find(guidUserfield)["resources"] as JObject, device) as JObject;
            var content = resources?.Properties().FirstOrDefault(p => string.Equals(p.Name, resourcePath, StringComparison.OrdinalIgnoreCase))?.Value;
            if (content == null)
            {
                throw new KeyNotFoundException("The user field " + guidUserfield + " has no resource " + resourcePath + " for " + device + ".");
            }
            type = UtilCommons.GetImageType(resourcePath);
            return new ImageStream(Convert.FromBase64String((string)content));
        }
    }
}
