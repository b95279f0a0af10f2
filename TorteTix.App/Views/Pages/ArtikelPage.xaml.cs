/*
 * Shows the ArtikelViewModel as the page's data context. Each arrival on the page runs
 * BeimAnzeigenAsync, and leaving it does nothing.
 */
using System.Threading.Tasks;
using System.Windows.Controls;
using TorteTix.App.ViewModels;
using Wpf.Ui.Abstractions.Controls;

namespace TorteTix.App.Views.Pages;

public partial class ArtikelPage : Page, INavigationAware
{
    private readonly ArtikelViewModel _viewModel;

    public ArtikelPage(ArtikelViewModel viewModel)
    {
        _viewModel = viewModel;
        DataContext = viewModel;
        InitializeComponent();
    }

    public Task OnNavigatedToAsync() => _viewModel.BeimAnzeigenAsync();

    public Task OnNavigatedFromAsync() => Task.CompletedTask;
}
