/*
 * Page that gets its view model from the constructor and sets it as the data context before
 * loading the XAML.
 */
using System.Windows.Controls;
using TorteTix.App.ViewModels;

namespace TorteTix.App.Views.Pages;

public partial class UeberPage : Page
{
    public UeberPage(UeberViewModel viewModel)
    {
        DataContext = viewModel;
        InitializeComponent();
    }
}
