// Stands in for UnityDI (DependencyAttribute, Container): a small working container that builds up [Dependency] properties.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityDI
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DependencyAttribute : Attribute
    {
    }

    public class Container
    {
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();
        private readonly Dictionary<Type, Type> _types = new Dictionary<Type, Type>();

        public Container RegisterInstance<T>(T instance)
        {
            _instances[typeof(T)] = instance;
            return this;
        }

        /// <summary>TImpl is created on the first Resolve, built up, then kept.</summary>
        public Container RegisterType<TService, TImpl>() where TImpl : class, TService
        {
            _instances.Remove(typeof(TService));
            _types[typeof(TService)] = typeof(TImpl);
            return this;
        }

        public T Resolve<T>() => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            if (_instances.TryGetValue(type, out var instance))
            {
                return instance;
            }
            if (!_types.TryGetValue(type, out var impl))
            {
                throw new InvalidOperationException("UnityDI: type " + type.FullName + " is not registered");
            }
            instance = Activator.CreateInstance(impl, true);
            _instances[type] = instance;
            BuildUp(instance);
            return instance;
        }

        /// <summary>Sets every [Dependency] property (any setter access) from the registrations.</summary>
        public void BuildUp(object obj)
        {
            for (var t = obj.GetType(); t != null; t = t.BaseType)
            {
                foreach (var p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(p => p.IsDefined(typeof(DependencyAttribute), true)))
                {
                    p.SetValue(obj, Resolve(p.PropertyType));
                }
            }
        }
    }
}
