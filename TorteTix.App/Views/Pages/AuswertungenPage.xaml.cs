/*
 * Binds the page to AuswertungenViewModel. Every navigation to the page calls BeimAnzeigenAsync,
 * and navigating away completes at once.
 */
using System.Threading.Tasks;
using System.Windows.Controls;
using TorteTix.App.ViewModels;
using Wpf.Ui.Abstractions.Controls;

namespace TorteTix.App.Views.Pages;

public partial class AuswertungenPage : Page, INavigationAware
{
    private readonly AuswertungenViewModel _viewModel;

    public AuswertungenPage(AuswertungenViewModel viewModel)
    {
        _viewModel = viewModel;
        DataContext = viewModel;
        InitializeComponent();
    }

    public Task OnNavigatedToAsync() => _viewModel.BeimAnzeigenAsync();

    public Task OnNavigatedFromAsync() => Task.CompletedTask;
}
