using System;

namespace JALVINO.SH.Service.Infrastructure.DependencyManagement
{
    /// <summary>
    /// 对象容器
    /// </summary>
    public interface IObjectContainer
    {

        /// <summary>
        /// 容器实例
        /// </summary>
        object Container { get; }

        /// <summary>
        /// 获取一个实例
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        T Get<T>();

        /// <summary>
        /// 获取一个实例
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        T Get<T>(string key);

        /// <summary>
        /// 获取一个实例
        /// </summary>
        /// <returns></returns>
        object Get(string key);

        /// <summary>
        /// 获取一个实例
        /// </summary>
        /// <returns></returns>
        object Get(Type type);

        /// <summary>
        /// 注入单例对象
        /// </summary>
        /// <typeparam name="I">接口</typeparam>
        /// <typeparam name="T">实现</typeparam>
        /// <param name="key">注入Key</param>
        void RegistSingleton<I, T>(string key = "") where I : class where T : I;

        /// <summary>
        /// 注入一个实例
        /// </summary>
        /// <typeparam name="I"></typeparam>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="instance"></param>
        void RegistSingleton<I, T>(string key, I instance) where I : class where T : I;

        /// <summary>
        /// 移除组件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        void Remove<T>(string key);

        /// <summary>
        /// 移除组件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        void Remove<T>();

        /// <summary>
        /// 获取类型下的所有实例
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        T[] GetAll<T>();
    }
}
