/*
 * Owns a Ninject kernel built from a module and rebuilds it on demand, disposing the previous
 * kernel each time. ResetModule rebuilds from the module given at construction. SetModule builds
 * from another module without storing it, so a later ResetModule returns to the original.
 * Disposing releases the kernel and the stored module.
 */
using System;

using Ninject;
using Ninject.Modules;

namespace SailPlayPlugin.App.DependencyInjection.Controllers
{
    public class NinjectController : IDisposable
    {
        public IKernel Kernel { get; private set; }

        private readonly NinjectModule Module;

        public NinjectController(NinjectModule module)
        {
            Module = module;

            ResetModule();
        }

        public void ResetModule()
        {
            Kernel?.Dispose();
            Kernel = new StandardKernel(Module);
        }

        public void SetModule(NinjectModule ninjectModule)
        {
            Kernel?.Dispose();
            Kernel = new StandardKernel(ninjectModule);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                Kernel?.Dispose();
                Module?.Dispose();
            }
        }

        /// <summary>
        /// The finalizer passes false, so it disposes neither the kernel nor the module.
        /// </summary>
        ~NinjectController()
        {
            Dispose(false);
        }
    }
}
