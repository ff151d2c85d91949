// Stand-in for EVMETOR.Core.Data.Flying.Emit.DelegateGenerator (outside library): a compiled getter
// for a property.
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace EVMETOR.Core.Data.Flying.Emit
{
    public static class DelegateGenerator
    {
        public static Func<object, object> CreateValueGetter(this PropertyInfo property)
        {
            var instance = Expression.Parameter(typeof(object), "instance");
            var body = Expression.Convert(
                Expression.Property(Expression.Convert(instance, property.DeclaringType), property),
                typeof(object));
            return Expression.Lambda<Func<object, object>>(body, instance).Compile();
        }
    }
}
