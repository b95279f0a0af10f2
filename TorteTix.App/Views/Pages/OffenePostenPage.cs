/*
 * Open-items page that gets its view model from the constructor and sets it as the data context
 * before loading the XAML. It passes navigation to the page on to BeimAnzeigenAsync, and leaving
 * finishes at once.
 */
using TorteTix.App.ViewModels;
using Wpf.Ui.Abstractions.Controls;

namespace TorteTix.App.Views.Pages;

public partial class OffenePostenPage : INavigationAware
{
    private readonly OffenePostenViewModel _viewModel;

    public OffenePostenPage(OffenePostenViewModel viewModel)
    {
        _viewModel = viewModel;
        DataContext = viewModel;
        InitializeComponent();
    }

    public Task OnNavigatedToAsync() => _viewModel.BeimAnzeigenAsync();

    public Task OnNavigatedFromAsync() => Task.CompletedTask;
}
