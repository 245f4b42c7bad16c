using Awesome.Iiko.MtsClients.Interfaces;
using Awesome.Iiko.SailPlayClients.Interfaces;
using Awesome.Iiko.ViewSession;
using LazyCache;
using Ninject;
using Ninject.Modules;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using SailPlayPlugin.App.DependencyInjection.Controllers;
using SailPlayPlugin.App.DependencyInjection.Modules;
using SailPlayPlugin.App.Interfaces;
using System;

namespace SailPlayPlugin
{
    /// <summary>
    /// Статический класс, для предоставления доступа к общим интерфейсам.
    /// </summary>
    public static class PluginContext
    {
        #region StaticFields

        /// <summary>
        /// Контроллер зависимостей.
        /// </summary>
        private static readonly NinjectController Controller = new NinjectController(new PluginContextModule());

        #endregion

        #region StaticProperties

        /// <summary>
        /// Предоставляет доступ к контроллеру зависимостей.
        /// </summary>
        public static IKernel Kernel => Controller.Kernel;

        /// <summary>
        /// Предоставляет доступ к сервису логов iiko.Office.
        /// </summary>
        public static ILog IikoLogger => Kernel.Get<ILog>();

        /// <summary>
        /// Предоставляет доступ к сервису кэша.
        /// </summary>
        public static IAppCache AppCache => Kernel.Get<IAppCache>();

        /// <summary>
        /// Предоставляет доступ к реквизитам пользователя.
        /// </summary>
        public static ICredentials Credentials => Kernel.Get<ICredentials>();

        /// <summary>
        /// Предоставляет доступ к контейнеру зависимостей сторонних сервисов.
        /// </summary>
        public static IServiceProvider Services => Kernel.Get<IServiceProvider>();

        /// <summary>
        /// Предоставляет доступ к сервису лицензий iiko.Office.
        /// </summary>
        public static ILicensingService Licensing => Kernel.Get<ILicensingService>();

        /// <summary>
        /// Предоставляет доступ к сервису операций iiko.Office.
        /// </summary>
        public static IOperationService Operations => Kernel.Get<IOperationService>();

        /// <summary>
        /// Предоставляет доступ к сервису уведомлений iiko.Office.
        /// </summary>
        public static INotificationService Notifications => Kernel.Get<INotificationService>();

        /// <summary>
        /// Предоставляет доступ к сервису внешних интеграций iiko.Office.
        /// </summary>
        public static IPluginIntegrationService Integration => Kernel.Get<IPluginIntegrationService>();

        /// <summary>
        /// Предоставляет доступ к сервису текущей сессии iiko.Office.
        /// </summary>
        public static IViewSession ViewSession => Kernel.Get<IViewSession>();

        /// <summary>
        /// Предоставляет доступ к сервису работы с пользователя SailPlay.
        /// </summary>
        public static IUserClient UserClient => Kernel.Get<IUserClient>();

        /// <summary>
        /// Предоставляет доступ к сервису отправителя пользователей SailPlay.
        /// </summary>
        public static ISenderClient SenderClient => Kernel.Get<ISenderClient>();

        /// <summary>
        /// Предоставляет доступ к сервису работы чеками SailPlay.
        /// </summary>
        public static IPurchaseClient PurchaseClient => Kernel.Get<IPurchaseClient>();

        /// <summary>
        /// Предоставляет доступ к сервису промокодов SailPlay.
        /// </summary>
        public static IPromocodeClient PromocodeClient => Kernel.Get<IPromocodeClient>();

        /// <summary>
        /// Предоставляет доступ к сервису работы с маркетинговой базой Мтс.
        /// </summary>
        public static IPremiumClient PremiumClient => Kernel.Get<IPremiumClient>();

        /// <summary>
        /// Предоставляет доступ к сервису конфигурации плагина.
        /// </summary>
        public static IPluginConfig Config => Kernel.Get<IPluginConfig>();

        /// <summary>
        /// Предоставляет доступ к сервису конфигурации плагина для Мтс.
        /// </summary>
        public static IMtsConfig MtsConfig => Kernel.Get<IMtsConfig>();

        #endregion

        #region StaticMethods

        /// <summary>
        /// Сбрасывает контроллер зависимостей до начальной инициализации.
        /// </summary>
        public static void ResetModule()
            => Controller.ResetModule();

        /// <summary>
        /// Устанавливает указанные модули в контроллер.
        /// </summary>
        public static void SetModule(NinjectModule module)
            => Controller.SetModule(module);

        /// <summary>
        /// Инициализирует класс.
        /// </summary>
        public static void Initialize()
        { }

        #endregion
    }
}
