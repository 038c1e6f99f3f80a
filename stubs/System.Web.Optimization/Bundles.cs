// Stand-in for Microsoft.AspNet.Web.Optimization (System.Web.Optimization), which is not served:
// only the members BundleConfig calls. A bundle keeps the virtual path it is registered under
// and the script paths included in it.
using System.Collections.Generic;

namespace System.Web.Optimization
{
    public class Bundle
    {
        public Bundle(string virtualPath) { Path = virtualPath; }
        public string Path { get; private set; }
        public List<string> Files { get; } = new List<string>();

        public Bundle Include(params string[] virtualPaths)
        {
            Files.AddRange(virtualPaths);
            return this;
        }
    }

    public class ScriptBundle : Bundle
    {
        public ScriptBundle(string virtualPath) : base(virtualPath) { }
    }

    public class BundleCollection : List<Bundle>
    {
    }

    public static class BundleTable
    {
        public static BundleCollection Bundles { get; } = new BundleCollection();
    }
}
