/*
 * Plain page with no view model; it only builds its XAML content.
 */
using System.Windows.Controls;

namespace TorteTix.App.Views.Pages;

public partial class HilfePage : Page
{
    public HilfePage()
    {
        InitializeComponent();
    }
}
