// Stand-in for the missing product library PrireNor.Configuration.Assembly: resolves an assembly that
// the runtime could not find, among those already loaded and those in the application's bin folder.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PrireNor.Configuration.Assembly
{
    public partial class CAssemblyManagerService
    {
        public static CAssemblyManagerService Instance { get; } = new CAssemblyManagerService();

        public System.Reflection.Assembly LoadFirstAssemblyFoundInArgs(ResolveEventArgs args)
        {
            var name = new AssemblyName(args.Name).Name;
            var loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
            if (loaded != null)
            {
                return loaded;
            }
            foreach (var folder in new[] { AppDomain.CurrentDomain.RelativeSearchPath, AppDomain.CurrentDomain.BaseDirectory })
            {
                if (string.IsNullOrEmpty(folder))
                {
                    continue;
                }
                var path = Path.Combine(folder, name + ".dll");
                if (File.Exists(path))
                {
                    return System.Reflection.Assembly.LoadFrom(path);
                }
            }
            return null;
        }
    }
}
