// Stand-in for Ninject (not served here): the kernel, modules and method bindings the plug-in's PluginContext uses.
using System;
using System.Collections.Generic;
using Ninject.Activation;
using Ninject.Modules;
using Ninject.Syntax;

namespace Ninject
{
    public interface IKernel : IDisposable
    {
        IBindingToSyntax<T> Bind<T>();

        object Get(Type service);
    }

    public class StandardKernel : IKernel
    {
        private readonly Dictionary<Type, Func<object>> _bindings = new Dictionary<Type, Func<object>>();

        public StandardKernel(params INinjectModule[] modules)
        {
            foreach (var module in modules)
            {
                module.OnLoad(this);
            }
        }

        public IBindingToSyntax<T> Bind<T>() => new Binding<T>(this);

        public object Get(Type service)
        {
            lock (_bindings)
            {
                // An unbound type always throws here, whereas Ninject builds an implicit
                // self-binding for a concrete class and activates that.
                if (!_bindings.TryGetValue(service, out var resolve))
                {
                    throw new ActivationException($"No binding for {service.FullName}.");
                }

                return resolve();
            }
        }

        internal void SetBinding(Type service, Func<object> resolve)
        {
            lock (_bindings)
            {
                // A later binding for the same type replaces the earlier one here; Ninject keeps
                // both and throws on a Get that matches more than one.
                _bindings[service] = resolve;
            }
        }

        /// <summary>
        /// Does nothing here; disposing a Ninject kernel also disposes the IDisposable instances it
        /// has cached, such as singletons.
        /// </summary>
        public void Dispose()
        {
        }

        private sealed class Binding<T> : IBindingToSyntax<T>, IBindingWhenInNamedWithOrOnSyntax<T>
        {
            private readonly StandardKernel _kernel;
            private Func<IContext, T> _method;

            public Binding(StandardKernel kernel) => _kernel = kernel;

            public IBindingWhenInNamedWithOrOnSyntax<T> ToMethod(Func<IContext, T> method)
            {
                _method = method;
                _kernel.SetBinding(typeof(T), () => _method(new Context(typeof(T))));
                return this;
            }

            public IBindingNamedWithOrOnSyntax<T> InSingletonScope()
            {
                var instance = new Lazy<T>(() => _method(new Context(typeof(T))));
                _kernel.SetBinding(typeof(T), () => instance.Value);
                return this;
            }
        }

        private sealed class Context : IContext
        {
            public Context(Type service) => Service = service;

            public Type Service { get; }
        }
    }

    public static class ResolutionExtensions
    {
        public static T Get<T>(this IKernel kernel) => (T)kernel.Get(typeof(T));
    }

    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message)
        {
        }
    }
}

namespace Ninject.Activation
{
    public interface IContext
    {
        Type Service { get; }
    }
}

namespace Ninject.Syntax
{
    public interface IBindingToSyntax<T>
    {
        IBindingWhenInNamedWithOrOnSyntax<T> ToMethod(Func<IContext, T> method);
    }

    public interface IBindingNamedWithOrOnSyntax<T>
    {
    }

    public interface IBindingWhenInNamedWithOrOnSyntax<T> : IBindingNamedWithOrOnSyntax<T>
    {
        IBindingNamedWithOrOnSyntax<T> InSingletonScope();
    }
}

namespace Ninject.Modules
{
    public interface INinjectModule : IDisposable
    {
        void OnLoad(IKernel kernel);
    }

    public abstract class NinjectModule : INinjectModule
    {
        public IKernel Kernel { get; private set; }

        public void OnLoad(IKernel kernel)
        {
            Kernel = kernel;
            Load();
        }

        public abstract void Load();

        protected IBindingToSyntax<T> Bind<T>() => Kernel.Bind<T>();

        public void Dispose()
        {
        }
    }
}
