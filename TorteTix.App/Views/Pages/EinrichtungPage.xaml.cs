/*
 * Page that MainWindow opens at startup when no firm profile loads. It binds EinrichtungViewModel
 * and runs its BeimAnzeigenAsync whenever the page is shown.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using TorteTix.App.ViewModels;
using Wpf.Ui.Abstractions.Controls;

namespace TorteTix.App.Views.Pages;

public partial class EinrichtungPage : Page, INavigationAware
{
    private readonly EinrichtungViewModel _viewModel;

    public EinrichtungPage(EinrichtungViewModel viewModel)
    {
        _viewModel = viewModel;
        DataContext = viewModel;
        InitializeComponent();
    }

    public Task OnNavigatedToAsync() => _viewModel.BeimAnzeigenAsync();

    public Task OnNavigatedFromAsync() => Task.CompletedTask;
}
