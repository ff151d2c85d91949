/*
 * Turns the rows of an IDataReader into model objects by copying each column into the public
 * writable property that has the same name and the same type. Setters are not called by reflection
 * each time. GetSetDelegate compiles a delegate per type and property with GetExecuteDelegate and
 * keeps it in a static cache, so only the first row of a type pays for compiling. ToList drives
 * Copy once per row, and Copy asks the cache for each matching column.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System;
using System.Reflection;
using System.Collections;
using System.Linq.Expressions;
using System.Reflection.Emit;

namespace Jalvino.SQ10.Core
{
    /// <summary>
    /// 数据读取操作器将读取到的值转为数组
    /// </summary>
    public static class ObjectLinqConverter
    {
        /// <summary>
        /// Maps the key "type qualified name|property name|set" to a compiled setter delegate. It is shared
        /// by all callers and all model types for the life of the process, and it is never cleared.
        /// </summary>
        private static Hashtable _setterCache = new Hashtable();
        /// <summary>
        /// 将一个数据读取器转为模型列表
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static IList<T> ToList<T>(IDataReader reader) where T : new()
        {
            // Reads the reader through to its end, so after this it has no rows left. The reader
            // is not closed here.
            List<T> result = new List<T>();
            while (reader.Read())
            {
                // Each row gets a fresh instance from the new() constraint. A property whose
                // column is missing or DBNull therefore keeps the value its constructor gave it.
                var o = new T();
                Copy(reader, o);
                result.Add(o);
            }
            return result;
        }

        /// <summary>
        /// 从IDataReader中复制数据到实例
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        public static void Copy(IDataReader source, object target)
        {
            // A null target returns at once, without reading any column.
            if (target == null) return;
            var properties = (target.GetType()).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty);
            for (var i = 0; i < source.FieldCount; i++)
            {
                var _value = source[i];
                string _FieldName = source.GetName(i);
                Type _FieldType = source.GetFieldType(i);
                // The match needs the exact, case-sensitive name and the exact CLR type. An int
                // column therefore skips a long or int? property, and a column named "age" skips a
                // property named Age.
                var _Property = properties.FirstOrDefault(p => p.Name.Equals(_FieldName) && p.PropertyType == _FieldType);
                if (_Property == default(PropertyInfo) || !_Property.CanWrite) continue;
                // DBNull and null are not written, so the property keeps its earlier value rather
                // than being reset.
                if (_value != null && _value != DBNull.Value)
                {
                    // The property is looked up again by name on the runtime type, because the
                    // cache keys on that name rather than on the PropertyInfo.
                    var func = GetSetDelegate(target, _Property.Name);
                    if (func != null)
                        func(target, new object[] { _value });
                }
            }
        }

        /// <summary>
        /// Returns the cached setter for the property, or builds and caches one on first use. It
        /// returns null when the property has no public set accessor.
        /// </summary>
        private static Func<object, object[], object> GetSetDelegate(object obj, string name)
        {
            if (obj == null)
                throw new ArgumentException("参数obj不能为null");
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("参数name不能为空或null");
            // For example, setting Name on a model type gives a key of that type's qualified name followed
            // by "|Name|set".
            string key = obj.GetType().AssemblyQualifiedName + "|" + name + "|set";
            if (_setterCache.ContainsKey(key)) return _setterCache[key] as Func<object, object[], object>;
            MethodInfo methodInfo = obj.GetType().GetProperty(name).GetSetMethod();
            if (methodInfo == null) return null;
            var action = GetExecuteDelegate(methodInfo);
            lock (_setterCache.SyncRoot)
            {
                _setterCache[key] = action;
            }
            return action;
        }

        /// <summary>
        /// Compiles a method into a delegate of the form (instance, parameters) =&gt;
        /// ((DeclaringType)instance).Method((P0)parameters[0], ...). Each element is cast to its
        /// parameter type, so a setter for an int property needs a boxed int in parameters[0]. Any
        /// other type throws InvalidCastException when the delegate is called.
        /// </summary>
        public static Func<object, object[], object> GetExecuteDelegate(MethodInfo methodInfo)
        {
            //参数表达式
            ParameterExpression instanceExpression = Expression.Parameter(typeof(object), "instance");
            ParameterExpression parametersExpression = Expression.Parameter(typeof(object[]), "parameters");
            //参数集合
            List<Expression> parameterExpressionList = new List<Expression>();
            ParameterInfo[] parameterInfoArray = methodInfo.GetParameters();
            for (int i = 0; i < parameterInfoArray.Length; i++)
            {
                BinaryExpression valueObj = Expression.ArrayIndex(parametersExpression, Expression.Constant(i));
                UnaryExpression value = Expression.Convert(valueObj, parameterInfoArray[i].ParameterType);
                parameterExpressionList.Add(value);
            }
            //实例表达式
            var instanceCastExpression = methodInfo.IsStatic ? null : Expression.Convert(instanceExpression, methodInfo.ReflectedType);
            //函数表达式
            var methodCallExpression = Expression.Call(instanceCastExpression, methodInfo, parameterExpressionList);
            // Action and Func cannot share one lambda type. Void methods are wrapped so that the
            // caller always receives a Func that returns null.
            if (methodCallExpression.Type == typeof(void))
            {
                var expression = Expression.Lambda<Action<object, object[]>>(methodCallExpression, instanceExpression, parametersExpression);
                Action<object, object[]> execute = expression.Compile();
                return (instance, parameters) =>
                {
                    execute(instance, parameters);
                    return null;
                };
            }
            else
            {
                // A non-void result is boxed to object so value-type returns fit the Func
                // signature.
                UnaryExpression instanceCast = Expression.Convert(methodCallExpression, typeof(object));
                var expression = Expression.Lambda<Func<object, object[], object>>(instanceCast, instanceExpression, parametersExpression);
                return expression.Compile();
            }
        }
    }
}
