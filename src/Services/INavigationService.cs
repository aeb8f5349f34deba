/*
 * Navigation by view model type: push that view model's page, optionally handing it a parameter,
 * or pop one page.
 */
using System.Threading.Tasks;
using CyreRo.ViewModels;

namespace CyreRo.Services
{
    public interface INavigationService
    {
        Task NavigateToAsync<TViewModel>() where TViewModel : ViewModelBase;
        Task NavigateToAsync<TViewModel>(object parameter) where TViewModel : ViewModelBase;
        Task GoBackAsync();
    }
}
