// Stand-in for the Prism library (Prism.Core, Prism.Wpf, Prism.Unity), which NuGet does not serve
// here. Only the members that the program calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Unity;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Unity")]

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>
    /// Holds one event object per event type; every GetEvent of the same type returns it.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                if (!events.TryGetValue(typeof(TEventType), out EventBase existing))
                {
                    existing = new TEventType();
                    events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }

    /// <summary>
    /// Delivers synchronously, on the publisher's thread, to the subscribers in subscription order.
    /// </summary>
    public abstract class EventBase
    {
        private readonly List<Delegate> subscribers = new List<Delegate>();

        protected void Add(Delegate subscriber)
        {
            lock (subscribers)
                subscribers.Add(subscriber);
        }

        protected Delegate[] Subscribers()
        {
            lock (subscribers)
                return subscribers.ToArray();
        }
    }

    public class PubSubEvent : EventBase
    {
        public void Subscribe(Action action) => Add(action);

        public void Publish()
        {
            foreach (Action action in Subscribers())
                action();
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public void Subscribe(Action<TPayload> action) => Add(action);

        public void Publish(TPayload payload)
        {
            foreach (Action<TPayload> action in Subscribers())
                action(payload);
        }
    }
}

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);
    }

    public interface IContainerRegistry
    {
        IContainerRegistry Register(Type from, Type to, string name);
    }

    public static class ContainerExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));

        /// <summary>
        /// Registers T under a name.
        /// </summary>
        public static IContainerRegistry Register<T>(this IContainerRegistry registry, string name) => registry.Register(typeof(T), typeof(T), name);
    }

    /// <summary>
    /// Both faces of the Unity container that the application and its modules see.
    /// </summary>
    public class UnityContainerExtension : IContainerProvider, IContainerRegistry
    {
        public IUnityContainer Instance { get; } = new UnityContainer();

        public object Resolve(Type type) => Instance.Resolve(type);

        public IContainerRegistry Register(Type from, Type to, string name)
        {
            Instance.RegisterType(from, to, name);
            return this;
        }
    }
}

namespace Prism.Modularity
{
    /// <summary>
    /// A module has either the old form, Initialize(), or the new one, RegisterTypes(IContainerRegistry)
    /// and OnInitialized(IContainerProvider). net48 has no default interface members, so the interface
    /// names none and ModuleCatalog.InitializeModules calls whichever form the module has.
    /// </summary>
    public interface IModule
    {
    }

    public interface IModuleCatalog
    {
        IModuleCatalog AddModule(Type moduleType);
    }

    public static class ModuleCatalogExtensions
    {
        public static IModuleCatalog AddModule<T>(this IModuleCatalog catalog) where T : IModule => catalog.AddModule(typeof(T));
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<Type> modules = new List<Type>();

        public IModuleCatalog AddModule(Type moduleType)
        {
            modules.Add(moduleType);
            return this;
        }

        /// <summary>
        /// Builds each module through the container, in the order added, and runs its initialisation.
        /// </summary>
        public void InitializeModules(UnityContainerExtension container)
        {
            foreach (Type type in modules)
            {
                object module = container.Resolve(type);
                Invoke(module, "RegisterTypes", typeof(IContainerRegistry), container);
                Invoke(module, "OnInitialized", typeof(IContainerProvider), container);
                Invoke(module, "Initialize", null, null);
            }
        }

        private static void Invoke(object module, string name, Type parameterType, object argument)
        {
            Type[] types = parameterType == null ? Type.EmptyTypes : new[] { parameterType };
            module.GetType().GetMethod(name, types)?.Invoke(module, parameterType == null ? null : new[] { argument });
        }
    }
}

namespace Prism.Regions
{
    public interface IRegionManager
    {
    }

    /// <summary>
    /// Views are registered by region name in one registry for the whole process, whichever region
    /// manager they were registered through. A ContentControl that gets a RegionName shows the first
    /// view registered under that name, made through the container, once the layout that holds it is
    /// built and loaded (the dispatcher's Loaded priority), not while the shell is still building it;
    /// all hosts waiting then are filled in one operation, so every region's view exists before any
    /// view's Loaded runs, as under Prism. Hosts in tabs not shown yet are filled too, as the shell
    /// and the CT manager expect every pane's model. A view registered later fills a region that is
    /// still empty, in the same way.
    /// </summary>
    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        /// <summary>
        /// Set by the application to build views through its container.
        /// </summary>
        public static Func<Type, object> CreateView = Activator.CreateInstance;

        private static readonly Dictionary<string, List<Type>> views = new Dictionary<string, List<Type>>();
        private static readonly Dictionary<string, List<ContentControl>> regions = new Dictionary<string, List<ContentControl>>();
        private static readonly List<KeyValuePair<ContentControl, string>> unfilled = new List<KeyValuePair<ContentControl, string>>();

        internal static void Register(string regionName, Type viewType)
        {
            if (!views.TryGetValue(regionName, out List<Type> list))
                views[regionName] = list = new List<Type>();
            list.Add(viewType);
            if (regions.TryGetValue(regionName, out List<ContentControl> hosts))
                foreach (ContentControl host in hosts)
                    FillWhenLoaded(host, regionName);
        }

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ContentControl host) || !(e.NewValue is string regionName))
                return;
            if (!regions.TryGetValue(regionName, out List<ContentControl> hosts))
                regions[regionName] = hosts = new List<ContentControl>();
            hosts.Add(host);
            FillWhenLoaded(host, regionName);
        }

        private static void FillWhenLoaded(ContentControl host, string regionName)
        {
            unfilled.Add(new KeyValuePair<ContentControl, string>(host, regionName));
            if (unfilled.Count > 1)
                return;
            host.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                KeyValuePair<ContentControl, string>[] hosts = unfilled.ToArray();
                unfilled.Clear();
                foreach (KeyValuePair<ContentControl, string> entry in hosts)
                    if (entry.Key.Content == null && views.TryGetValue(entry.Value, out List<Type> list))
                        entry.Key.Content = CreateView(list[0]);
            }));
        }
    }

    public static class RegionManagerExtensions
    {
        public static IRegionManager RegisterViewWithRegion(this IRegionManager regionManager, string regionName, Type viewType)
        {
            RegionManager.Register(regionName, viewType);
            return regionManager;
        }
    }
}

namespace Prism.Unity
{
    /// <summary>
    /// Startup handlers run first, then RegisterTypes, ConfigureModuleCatalog and CreateShell; the shell
    /// becomes the main window, the modules are initialised and the shell is shown.
    /// </summary>
    public abstract class PrismApplication : Application
    {
        private readonly UnityContainerExtension container = new UnityContainerExtension();

        public IContainerProvider Container => container;

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract Window CreateShell();

        protected virtual void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            container.Instance.RegisterInstance<IRegionManager>(new RegionManager());
            RegionManager.CreateView = container.Resolve;
            RegisterTypes(container);
            var catalog = new ModuleCatalog();
            ConfigureModuleCatalog(catalog);
            Window shell = CreateShell();
            MainWindow = shell;
            catalog.InitializeModules(container);
            shell?.Show();
        }
    }
}

namespace Prism.Mvvm
{
    /// <summary>Anchor of a namespace that files import; no member is used.</summary>
    public abstract class BindableBase
    {
    }
}

namespace Prism.Commands
{
    /// <summary>Anchor of a namespace that files import; no member is used.</summary>
    public class DelegateCommand
    {
    }
}

namespace Prism.Services.Dialogs
{
    /// <summary>Anchor of a namespace that files import; no member is used.</summary>
    public interface IDialogService
    {
    }
}
