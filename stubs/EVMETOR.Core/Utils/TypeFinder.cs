// Stand-in for EVMETOR.Core.Utils.ITypeFinder / AppDomainTypeFinder (outside library): finds classes
// of a type among the assemblies loaded in the application domain.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EVMETOR.Core.Utils
{
    public interface ITypeFinder
    {
        IEnumerable<Type> FindClassesOfType<T>(bool onlyConcreteClasses = true);
    }

    public class AppDomainTypeFinder : ITypeFinder
    {
        public IEnumerable<Type> FindClassesOfType<T>(bool onlyConcreteClasses = true)
        {
            var result = new List<Type>();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                result.AddRange(types.Where(t => typeof(T).IsAssignableFrom(t) && t.IsClass
                    && (!onlyConcreteClasses || !t.IsAbstract)));
            }
            return result;
        }
    }
}
