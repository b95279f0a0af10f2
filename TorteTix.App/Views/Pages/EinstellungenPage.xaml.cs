/*
 * Binds EinstellungenViewModel as the data context. Each navigation to the page calls
 * BeimAnzeigenAsync, and navigating away completes immediately.
 */
using System.Threading.Tasks;
using System.Windows.Controls;
using TorteTix.App.ViewModels;
using Wpf.Ui.Abstractions.Controls;

namespace TorteTix.App.Views.Pages;

public partial class EinstellungenPage : Page, INavigationAware
{
    private readonly EinstellungenViewModel _viewModel;

    public EinstellungenPage(EinstellungenViewModel viewModel)
    {
        _viewModel = viewModel;
        DataContext = viewModel;
        InitializeComponent();
    }

    public Task OnNavigatedToAsync() => _viewModel.BeimAnzeigenAsync();

    public Task OnNavigatedFromAsync() => Task.CompletedTask;
}
