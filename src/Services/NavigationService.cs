using System;
using System.Globalization;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using CyreRo.ViewModels;

namespace CyreRo.Services
{
    /// <summary>
    /// Pushes the page of a view model on the current Shell's navigation stack. The page is found
    /// by the convention ViewModelLocator uses the other way round: App.ViewModels.XViewModel is
    /// shown by App.Views.XView in the same assembly.
    /// </summary>
    public class NavigationService : INavigationService
    {
        public Task NavigateToAsync<TViewModel>() where TViewModel : ViewModelBase
        {
            return NavigateToAsync<TViewModel>(null);
        }

        public async Task NavigateToAsync<TViewModel>(object parameter) where TViewModel : ViewModelBase
        {
            var page = CreatePage(typeof(TViewModel));
            await Shell.Current.Navigation.PushAsync(page);
            // The page's own view model, the one AutoWireViewModel gave it, receives the payload.
            await ((ViewModelBase)page.BindingContext).InitializeAsync(parameter);
        }

        public Task GoBackAsync()
        {
            return Shell.Current.Navigation.PopAsync();
        }

        private static Page CreatePage(Type viewModelType)
        {
            var viewName = viewModelType.FullName.Replace(".ViewModels.", ".Views.");
            viewName = viewName.Substring(0, viewName.Length - "Model".Length);
            var viewAssemblyName = viewModelType.GetTypeInfo().Assembly.FullName;
            var viewType = Type.GetType(string.Format(CultureInfo.InvariantCulture, "{0}, {1}", viewName, viewAssemblyName));
            return (Page)Activator.CreateInstance(viewType);
        }
    }
}
