/*
 * Binds FirmenprofilViewModel and passes IVerlassenPruefen on to it. MainWindow therefore asks
 * this view model before navigating away from this page or closing the window while it is shown.
 * Arriving here runs BeimAnzeigenAsync.
 */
using System.Threading.Tasks;
using System.Windows.Controls;
using TorteTix.App.Services;
using TorteTix.App.ViewModels;
using Wpf.Ui.Abstractions.Controls;

namespace TorteTix.App.Views.Pages;

public partial class FirmenprofilPage : Page, INavigationAware, IVerlassenPruefen
{
    private readonly FirmenprofilViewModel _viewModel;

    public FirmenprofilPage(FirmenprofilViewModel viewModel)
    {
        _viewModel = viewModel;
        DataContext = viewModel;
        InitializeComponent();
    }

    public Task OnNavigatedToAsync() => _viewModel.BeimAnzeigenAsync();

    public Task OnNavigatedFromAsync() => Task.CompletedTask;

    public Task<bool> VerlassenErlaubtAsync() => _viewModel.VerlassenErlaubtAsync();
}
