/*
 * Registers the plugin's services in a Ninject kernel: a shared cache, accessors onto the iiko
 * front API plugin context, a view session, and the SailPlay and MTS clients. Front API bindings
 * have no scope, so each resolution reads the current context value again. Config bindings go
 * through PluginContext.AppCache with an expiry one minute after the entry is added, so a config
 * is loaded again only after that. Client bindings are singletons, so each client keeps the config
 * it read when it was first resolved.
 */
using System;

using Awesome.Iiko.MtsClients.Clients;
using Awesome.Iiko.MtsClients.Interfaces;
using Awesome.Iiko.MtsClients.Models;

using Awesome.Iiko.SailPlayClients.Clients;
using Awesome.Iiko.SailPlayClients.Interfaces;

using Awesome.Iiko.ViewSession;
using Awesome.Iiko.ViewSession.Enums;

using LazyCache;

using Ninject.Modules;

using Resto.Front.Api;
using Resto.Front.Api.Data.Security;

using SailPlayPlugin.App.Helpers;

using SailPlayPlugin.App.Interfaces;
using SailPlayPlugin.App.Models;

namespace SailPlayPlugin.App.DependencyInjection.Modules
{
    public class PluginContextModule : NinjectModule
    {
        public override void Load()
        {
            // One caching service is shared by every resolution of IAppCache.
            Bind<IAppCache>().ToMethod(context => new CachingService()).InSingletonScope();

            Bind<ILog>().ToMethod(context => Resto.Front.Api.PluginContext.Log);
            // No scope is set, so every resolution of ICredentials authenticates again with the
            // PIN from Consts.
            Bind<ICredentials>().ToMethod(context => Resto.Front.Api.PluginContext.Operations.AuthenticateByPin(Consts.IikoUserPin));
            Bind<IServiceProvider>().ToMethod(context => Resto.Front.Api.PluginContext.Services);
            Bind<IOperationService>().ToMethod(context => Resto.Front.Api.PluginContext.Operations);
            Bind<INotificationService>().ToMethod(context => Resto.Front.Api.PluginContext.Notifications);
            Bind<IPluginIntegrationService>().ToMethod(context => Resto.Front.Api.PluginContext.Integration);

            Kernel.Bind<IViewSession>()
                .ToMethod(context => new ViewSession(ProcessAttachingType.Automatic))
                .InSingletonScope();

            SailPlayClientsLoad();
            MtsClientsLoad();
        }

        private void SailPlayClientsLoad()
        {
            // On a cache miss PluginConfigHelper.Load runs and its result is kept until the
            // expiry; resolutions before then return the cached instance.
            Kernel.Bind<IPluginConfig>()
                .ToMethod(context => PluginContext.AppCache.GetOrAdd(
                    nameof(PluginConfig), PluginConfigHelper.Load, DateTimeOffset.Now.AddMinutes(1)
                ));
            
            // The SailPlay config is read through PluginContext.Config only when a client is first
            // resolved, so config changes do not reach a client already created.
            Kernel.Bind<IUserClient>()
                .ToMethod(context => new UserClient(PluginContext.Config.ToSailPlayConfig()))
                .InSingletonScope();

            Kernel.Bind<ISenderClient>()
                .ToMethod(context => new SenderClient(PluginContext.Config.ToSailPlayConfig()))
                .InSingletonScope();

            Kernel.Bind<IPurchaseClient>()
                .ToMethod(context => new PurchaseClient(PluginContext.Config.ToSailPlayConfig()))
                .InSingletonScope();

            Kernel.Bind<IPromocodeClient>()
                .ToMethod(context => new PromocodeClient(PluginContext.Config.ToSailPlayConfig()))
                .InSingletonScope();
        }

        private void MtsClientsLoad()
        {
            Kernel.Bind<IMtsConfig>()
                .ToMethod(context => PluginContext.AppCache.GetOrAdd(
                    nameof(MtsConfig), MtsConfigHelper.Load, DateTimeOffset.Now.AddMinutes(1)
                ));

            // The premium client is given the MTS config and the shared app cache when it is first
            // resolved.
            Kernel.Bind<IPremiumClient>()
                .ToMethod(context => new PremiumClient(PluginContext.MtsConfig, PluginContext.AppCache))
                .InSingletonScope();
        }
    }
}
