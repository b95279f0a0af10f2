/*
 * Binds DatenViewModel as the data context. BeimAnzeigenAsync runs on each navigation to the page;
 * leaving it does nothing.
 */
using System.Threading.Tasks;
using System.Windows.Controls;
using TorteTix.App.ViewModels;
using Wpf.Ui.Abstractions.Controls;

namespace TorteTix.App.Views.Pages;

public partial class DatenPage : Page, INavigationAware
{
    private readonly DatenViewModel _viewModel;

    public DatenPage(DatenViewModel viewModel)
    {
        _viewModel = viewModel;
        DataContext = viewModel;
        InitializeComponent();
    }

    public Task OnNavigatedToAsync() => _viewModel.BeimAnzeigenAsync();

    public Task OnNavigatedFromAsync() => Task.CompletedTask;
}
