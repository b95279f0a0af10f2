/*
 * Uses DashboardViewModel as the data context. Navigating here runs BeimAnzeigenAsync each time,
 * and leaving the page completes without work.
 */
using System.Threading.Tasks;
using System.Windows.Controls;
using TorteTix.App.ViewModels;
using Wpf.Ui.Abstractions.Controls;

namespace TorteTix.App.Views.Pages;

public partial class DashboardPage : Page, INavigationAware
{
    private readonly DashboardViewModel _viewModel;

    public DashboardPage(DashboardViewModel viewModel)
    {
        _viewModel = viewModel;
        DataContext = viewModel;
        InitializeComponent();
    }

    public Task OnNavigatedToAsync() => _viewModel.BeimAnzeigenAsync();

    public Task OnNavigatedFromAsync() => Task.CompletedTask;
}
