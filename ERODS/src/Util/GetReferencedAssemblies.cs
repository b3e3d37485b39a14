using System.Collections.Generic;
using System.Reflection;

namespace ERODS.Util
{
    public static class GetReferencedAssemblies
    {
        /// <summary>
        /// Every assembly the given one references, directly or through another, by name; those
        /// that cannot be loaded are left out.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, Assembly>> GetReferencedAssembliesRecursive(Assembly assembly)
        {
            var found = new Dictionary<string, Assembly>();
            var pending = new Stack<Assembly>(new[] { assembly });
            while (pending.Count > 0)
            {
                foreach (var name in pending.Pop().GetReferencedAssemblies())
                {
                    if (found.ContainsKey(name.Name))
                        continue;
                    try
                    {
                        var referenced = Assembly.Load(name);
                        found[name.Name] = referenced;
                        pending.Push(referenced);
                    }
                    catch
                    {
                    }
                }
            }
            return found;
        }
    }
}
