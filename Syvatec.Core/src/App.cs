using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross;
using MvvmCross.Localization;
using MvvmCross.Plugin.JsonLocalization;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Rest.Service;
using Syvatec.Core.Services;
using Syvatec.Core.ViewModels;
using Syvatec.Core.WebSocket.Services;

namespace Syvatec.Core
{
    /// <summary>
    /// The application: registers the services, the dialogs and the texts, starts with the
    /// connection list, and holds the state shared by the whole app.
    /// </summary>
    public class App : MvxApplication
    {
        /// <summary>
        /// Localisation folder of the texts, e.g. "en_US"; set by the platform before Initialize.
        /// </summary>
        public static string Language { get; set; }

        /// <summary>
        /// Receives the trace of services and statements while debugging; null otherwise.
        /// </summary>
        public static IDebug DebugOutput { get; set; }

        /// <summary>
        /// While set, actions are not run.
        /// </summary>
        public static bool DebuggingPause { get; set; }

        /// <summary>
        /// The global scope, owner of every application scope.
        /// </summary>
        public static DynamicObject ViewModel { get; } = new DynamicObject();

        /// <summary>
        /// Colours the platform puts here for value converters ("normal", "accent").
        /// </summary>
        public static Dictionary<string, object> Colors4Converter { get; } = new Dictionary<string, object>();

        /// <summary>
        /// The developer list currently shown, refreshed when the scopes change; null when hidden.
        /// </summary>
        public static INotifyDataSetChanged DevAdapter { get; set; }

        /// <summary>
        /// Classes the server's JSON is read into, by lower-case key: the class name without its
        /// "json" prefix (e.g. "function", "processview_board", "dynamicobject") and its
        /// JsonObject id (e.g. "component_form", "servicecall"), for every class of the core that
        /// implements IRestInterface.
        /// </summary>
        public static Dictionary<string, Type> JsonClasses { get; } = CreateJsonClasses();

        private static Dictionary<string, Type> CreateJsonClasses()
        {
            var classes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
            var types = typeof(App).GetTypeInfo().Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && typeof(IRestInterface).IsAssignableFrom(t)).ToList();
            foreach (var type in types)
                classes[type.Name.StartsWith("json") ? type.Name.Substring(4) : type.Name] = type;
            foreach (var type in types)
            {
                var id = type.GetAttributeValue((JsonObjectAttribute attribute) => attribute.Id);
                if (!string.IsNullOrEmpty(id) && !classes.ContainsKey(id))
                    classes.Add(id, type);
            }
            return classes;
        }

        public override void Initialize()
        {
            Mvx.LazyConstructAndRegisterSingleton<ISettingService, SettingService>();
            Mvx.LazyConstructAndRegisterSingleton<IConnectionService, ConnectionService>();
            Mvx.LazyConstructAndRegisterSingleton<IRestService, RestService>();
            Mvx.LazyConstructAndRegisterSingleton<IWebSocketService, WebSocketService>();
            Mvx.LazyConstructAndRegisterSingleton<ISyvatecService, SyvatecService>();

            // One object both takes the dialog requests and hands them to the platform.
            var dialog = new DisplayDialog();
            Mvx.RegisterSingleton<IDisplayDialog>(dialog);
            Mvx.RegisterSingleton<IDisplayDialogSource>(dialog);

            if (!Mvx.CanResolve<IMvxMessenger>())
                Mvx.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());

            var texts = new TextProviderBuilder();
            texts.LoadResources(Language);
            Mvx.RegisterSingleton<IMvxTextProviderBuilder>(texts);
            Mvx.RegisterSingleton(texts.TextProvider);

            RegisterAppStart<MainViewModel>();
        }
    }
}
