/*
 * Adapts a Windsor container to IObjectContainer. The registration methods build singleton
 * components, optionally named. Every Get, GetAll and Remove call forwards to Resolve, ResolveAll
 * or Release on the wrapped container.
 */
using System;
using Castle.MicroKernel.Registration;
using Castle.Windsor;

namespace JALVINO.SH.Service.Infrastructure.DependencyManagement
{
    public class WindsorObjectContainer:IObjectContainer
    {
        private IWindsorContainer _container;

        public WindsorObjectContainer(IWindsorContainer windsorContainer)
        {
            _container = windsorContainer;
        }
       
        /// <summary>
        /// With an empty key the component keeps Windsor's default name. A non-empty key lets
        /// Get&lt;T&gt;(key) or Get(key) find it, and registering the same name twice makes Windsor
        /// throw.
        /// </summary>
        public void RegistSingleton<I, T>(string key = "") where I : class where T : I
        {
            var component = Component.For(typeof(I)).ImplementedBy(typeof(T));
            if (!string.IsNullOrEmpty(key))
            {
                component = component.Named(key);
            }
            component = component.LifestyleSingleton();
            _container.Register(component);
        }

        /// <summary>
        /// The supplied instance itself is registered under key, so every resolve of that name
        /// returns that same object.
        /// </summary>
        public void RegistSingleton<I, T>(string key, I instance) where I : class where T : I
        {
            var component = Component.For(typeof(I)).Instance(instance).Named(key).LifestyleSingleton();
            _container.Register(component);
        }

        /// <summary>
        /// Resolves the component, then hands it to Release. Release ends Windsor's tracking of
        /// that instance but leaves the registration in place, so a later Get still resolves.
        /// </summary>
        public void Remove<T>(string key)
        {
            _container.Release(Get<T>(key));
        }

        public void Remove<T>()
        {
            _container.Release(Get<T>());
        }

        public object Get(Type type)
        {
            return _container.Resolve(type);
        }

        public T Get<T>()
        {
            return _container.Resolve<T>();
        }
        public T Get<T>(string key)
        {
            return _container.Resolve<T>(key);
        }

        /// <summary>
        /// Resolving by name with type object returns whatever component is registered under key,
        /// whatever its service type.
        /// </summary>
        public object Get(string key)
        {
            return _container.Resolve(key, typeof(object));
        }

        public T[] GetAll<T>()
        {
            return _container.ResolveAll<T>();
        }

        public object Container
        {
            get
            {
                return _container;
            }
        }
    }
}
