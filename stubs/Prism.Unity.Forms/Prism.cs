// Stand-in for Prism (Prism.Core and Prism.Unity.Forms), which NuGet does not serve here. Only the
// members the app calls: the application that builds its Unity container, BindableBase, the view
// model locator and page navigation with parameters.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Navigation;
using Unity;
using Unity.Resolution;
using Xamarin.Forms;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }
}

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        T Resolve<T>();
    }

    public interface IContainerRegistry
    {
        void RegisterInstance<T>(T instance);
        void RegisterSingleton<TFrom, TTo>() where TTo : TFrom;
        void RegisterForNavigation<TView>() where TView : Page;
    }
}

namespace Prism.Mvvm
{
    public class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Views.XView gets ViewModels.XViewModel from the container, with a navigation service for that page.
    /// </summary>
    public static class ViewModelLocator
    {
        public static void SetAutowireViewModel(BindableObject view, bool value)
        {
            var page = view as Page;
            if (!value || page == null) return;
            var viewType = view.GetType();
            var name = viewType.FullName.Replace(".Views.", ".ViewModels.") + "Model";
            var viewModelType = viewType.Assembly.GetType(name);
            if (viewModelType == null) return;
            var container = ((Unity.PrismApplication)Application.Current).Registry;
            page.BindingContext = container.ResolveForPage(viewModelType, page);
        }
    }
}

namespace Prism.Navigation
{
    public class NavigationParameters : Dictionary<string, object>
    {
        public T GetValue<T>(string key) => (T)this[key];
    }

    public interface INavigationAware
    {
        void OnNavigatedFrom(NavigationParameters parameters);
        void OnNavigatedTo(NavigationParameters parameters);
        void OnNavigatingTo(NavigationParameters parameters);
    }

    public interface INavigationService
    {
        Task NavigateAsync(string name, NavigationParameters parameters = null);
        Task GoBackAsync(NavigationParameters parameters = null);
        Task GoBackToRootAsync();
    }

    /// <summary>
    /// Relative names push onto the page's NavigationPage; a leading '/' replaces the MainPage.
    /// </summary>
    class PageNavigationService : INavigationService
    {
        readonly Unity.UnityContainerExtension _container;
        readonly Page _page;

        public PageNavigationService(Unity.UnityContainerExtension container, Page page)
        {
            _container = container;
            _page = page;
        }

        public async Task NavigateAsync(string name, NavigationParameters parameters = null)
        {
            parameters = parameters ?? new NavigationParameters();
            var segments = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            var target = _container.CreatePage(segments.Last());
            var from = Current(Application.Current.MainPage);
            Aware(target)?.OnNavigatingTo(parameters);
            if (name.StartsWith("/"))
            {
                Page root = target;
                foreach (var segment in segments.Reverse().Skip(1))
                    if (_container.PageType(segment) == typeof(NavigationPage)) root = new NavigationPage(root);
                Application.Current.MainPage = root;
            }
            else
            {
                await _page.Navigation.PushAsync(target);
            }
            Aware(from)?.OnNavigatedFrom(parameters);
            Aware(target)?.OnNavigatedTo(parameters);
        }

        public async Task GoBackAsync(NavigationParameters parameters = null)
        {
            parameters = parameters ?? new NavigationParameters();
            var stack = _page.Navigation.NavigationStack;
            if (stack.Count < 2) return;
            var previous = stack[stack.Count - 2];
            Aware(previous)?.OnNavigatingTo(parameters);
            await _page.Navigation.PopAsync();
            Aware(_page)?.OnNavigatedFrom(parameters);
            Aware(previous)?.OnNavigatedTo(parameters);
        }

        public async Task GoBackToRootAsync()
        {
            var parameters = new NavigationParameters();
            var stack = _page.Navigation.NavigationStack;
            if (stack.Count < 2) return;
            var root = stack[0];
            Aware(root)?.OnNavigatingTo(parameters);
            await _page.Navigation.PopToRootAsync();
            Aware(_page)?.OnNavigatedFrom(parameters);
            Aware(root)?.OnNavigatedTo(parameters);
        }

        static Page Current(Page page) => page is NavigationPage navigationPage ? navigationPage.CurrentPage : page;

        static INavigationAware Aware(Page page) => page?.BindingContext as INavigationAware;
    }
}

namespace Prism.Unity
{
    public class UnityContainerExtension : IContainerProvider, IContainerRegistry
    {
        readonly Dictionary<string, Type> _pages = new Dictionary<string, Type>();

        public IUnityContainer Instance { get; } = new UnityContainer();

        public T Resolve<T>() => Instance.Resolve<T>();

        public void RegisterInstance<T>(T instance) => Instance.RegisterInstance(instance);

        public void RegisterSingleton<TFrom, TTo>() where TTo : TFrom => Instance.RegisterSingleton<TFrom, TTo>();

        public void RegisterForNavigation<TView>() where TView : Page => _pages[typeof(TView).Name] = typeof(TView);

        internal Type PageType(string name) => _pages.TryGetValue(name, out var type) ? type : throw new ArgumentException($"{name} is not registered for navigation");

        /// <summary>
        /// Pages are made with Activator.CreateInstance from the type that RegisterForNavigation
        /// keeps in its own dictionary. So a page needs a parameterless constructor and gets
        /// nothing from the Unity container, whereas Prism resolves navigation pages through its
        /// container.
        /// </summary>
        internal Page CreatePage(string name) => (Page)Activator.CreateInstance(PageType(name));

        internal object ResolveForPage(Type viewModelType, Page page) =>
            Instance.Resolve(viewModelType, new DependencyOverride<INavigationService>(new PageNavigationService(this, page)));
    }

    /// <summary>
    /// Builds the container, lets the platform and the app register their types, then calls OnInitialized.
    /// </summary>
    public abstract class PrismApplication : Application
    {
        protected PrismApplication(IPlatformInitializer initializer = null)
        {
            // Prism registers its own services, such as INavigationService, before the app's
            // types. This stub registers none, so a view model gets an INavigationService only
            // through the override in ResolveForPage.
            initializer?.RegisterTypes(Registry);
            RegisterTypes(Registry);
            OnInitialized();
        }

        internal UnityContainerExtension Registry { get; } = new UnityContainerExtension();

        public IContainerProvider Container => Registry;

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}
