#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using Castle.Core;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Jalvino.SQ10.Core;

#endregion

namespace Jalvino.SQ10.Core
{
    public interface IObjectWinsorContainer
    {
        object Container { get; set; }

        T Get<T>();

        /// <summary>
        ///     获取一个服务，使用设置好的 在IoC容器 中设置化好的 Key入参 如有不对 调用会触发程序异常停止
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <returns></returns>
        T Get<T>(string key);

        object Get(Type type);
        object Get(string key, IDictionary arguments);
        object Get(Type type, IDictionary arguments);
        void SetLifestyleTransient<I, T>() where I : class where T : I;
        void SetLifestyleTransient<I, T>(params Type[] interceptors) where I : class where T : I;

        /// <summary>
        ///     设置一个单例
        /// </summary>
        /// <typeparam name="I"></typeparam>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        void SetSingleton<I, T>(string key) where I : class where T : I;

        /// <summary>
        ///     智能设置
        /// </summary>
        /// <typeparam name="I"></typeparam>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="instance"></param>
        void SetSingleton<I, T>(string key, I instance) where I : class where T : I;
        void Set<I, T>(params Type[] interceptors);

        /// <summary>
        ///     通过反射设置对象
        /// </summary>
        /// <typeparam name="I"></typeparam>
        /// <typeparam name="T"></typeparam>
        /// <param name="dependencies">注入的对象</param>
        /// <param name="interceptors"></param>
        void Set<I, T>(
            IDictionary<string, Type> dependencies = null,
            params Type[] interceptors) where I : class where T : class, I;

        void Set(
            Type serviceType,
            Type implentationType,
            IDictionary<string, object> args = null,
            IDictionary<string, Type> dependencies = null,
            Type[] interceptors = null);

        void Set<T>(string key);

        /// <summary>
        ///     设置一个对象T
        /// </summary>
        /// <typeparam name="T"></typeparam>
        void Set<T>() where T : class;

        void Remove<T>(string key);
        void Remove<T>();
        void DisposeContainer();
    }

}
