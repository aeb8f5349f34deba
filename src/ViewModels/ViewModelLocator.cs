/*
 * Builds the app's Autofac container, exposes it statically and attaches view models to views by a
 * naming convention. RegisterDependencies must run before Resolve or any auto-wiring, because both
 * read the static container. Setting the AutoWireViewModel attached property on a page derives a
 * view model type from the page type's name, resolves that type from the container and sets it as
 * the page's BindingContext. OnAppearing and OnDisappearing forward page lifecycle calls to a view
 * model by reflection.
 */
using System;
using System.Globalization;
using System.Reflection;

using Autofac;
using Xamarin.Forms;

using CyreRo.Helpers;
using CyreRo.Services;

namespace CyreRo.ViewModels
{
    public static class ViewModelLocator
    {
        #region BINDABLE PROPERTIES
        public static readonly BindableProperty AutoWireViewModelProperty = BindableProperty.CreateAttached("AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), default(bool), propertyChanged: OnAutoWireViewModelChanged);

        public static bool GetAutoWireViewModel(BindableObject bindable)
        {
            return (bool)bindable.GetValue(AutoWireViewModelProperty);
        }

        public static void SetAutoWireViewModel(BindableObject bindable, bool value)
        {
            bindable.SetValue(AutoWireViewModelProperty, value);
        }

        private static void OnAutoWireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as Element;

            if (view == null)
            {
                return;
            }

            var viewType = view.GetType();

            var viewName = viewType.FullName.Replace(".Views.", ".ViewModels.");

            var viewAssemblyName = viewType.GetTypeInfo().Assembly.FullName;

            // For example, CyreRo.Views.DetailsView becomes "CyreRo.ViewModels.DetailsViewModel,
            // <view assembly>", so the view model must live in the same assembly as the view.
            var viewModelName = string.Format(CultureInfo.InvariantCulture, "{0}Model, {1}", viewName, viewAssemblyName);

            var viewModelType = Type.GetType(viewModelName);

            // If no matching type exists, the BindingContext stays as it was and no error is
            // raised.
            if (viewModelType == null)
            {
                return;
            }

            // The type must be registered in RegisterDependencies, otherwise Autofac throws.
            var viewModel = _container.Resolve(viewModelType);

            ((BindableObject)view).BindingContext = viewModel;
        }
        #endregion

        #region MEMBER VARIABLES
        private static ContainerBuilder _builder;
        private static IContainer _container;
        #endregion

        #region METHODS
        public static void OnAppearing(object viewModel)
        {
            // Looks up a public method with this name on the runtime type; an object without one
            // makes GetMethod return null, and the call then throws. Subclasses of ViewModelBase
            // have the method through the virtual base member.
            viewModel.GetType().GetMethod(nameof(OnAppearing)).Invoke(viewModel, null);
        }

        public static void OnDisappearing(object viewModel)
        {
            viewModel.GetType().GetMethod(nameof(OnDisappearing)).Invoke(viewModel, null);
        }

        public static T Resolve<T>() where T : class
        {
            return _container.Resolve<T>();
        }

        public static void RegisterDependencies()
        {
            _builder = new ContainerBuilder();

            #region VIEW MODELS
            // View models keep Autofac's default lifetime, so each Resolve creates a new instance.
            _builder.RegisterType<ServerViewModel>();
            _builder.RegisterType<LoginViewModel>();
            _builder.RegisterType<AboutViewModel>();
            _builder.RegisterType<QuickLinksViewModel>();
            _builder.RegisterType<DataPointsViewModel>();
            _builder.RegisterType<DataPointEntryViewModel>();
            _builder.RegisterType<ScannerViewModel>();
            _builder.RegisterType<ScannerMessageViewModel>();
            _builder.RegisterType<DetailsViewModel>();
            _builder.RegisterType<SessionExpiredViewModel>();
            #endregion

            #region INTEFACE IMPLEMENTATIONS
            // Services marked SingleInstance are created once, on first resolve, and then shared;
            // PreferenceService is the exception and is created on every resolve.
            _builder.RegisterType<LoggerService<Type>>().As<ILoggerService>().SingleInstance();

            _builder.RegisterType<NavigationService>().As<INavigationService>().SingleInstance();

            _builder.RegisterType<NetworkService>().As<INetworkService>().SingleInstance();
            _builder.RegisterType<PreferenceService>().As<IPreferenceService>();

            _builder.RegisterType<EnMPROWebService>().As<IEnMPROWebService>().SingleInstance();
            _builder.RegisterType<ApiHttpClient>().As<IApiHttpClient>().SingleInstance();

            _builder.RegisterType<ServiceHelper>().As<IServiceHelper>().SingleInstance();

            _builder.RegisterType<DBService>().As<IDBService>().SingleInstance();
            _builder.RegisterType<LocalDbService>().As<ILocalDbService>().SingleInstance();
            _builder.RegisterType<ConnectionService>().As<IConnectionService>().SingleInstance();

            _builder.RegisterType<MobileService>().As<IMobileService>().SingleInstance();
            #endregion

            // Calling this again builds a new container and replaces the old one, so Resolve then
            // returns new singletons instead of the earlier ones.
            _container = _builder.Build();
        }
        #endregion
    }
}
