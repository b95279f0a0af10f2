/*
 * Code-behind for a user control whose constructor only loads its XAML content.
 */
using System.Windows.Controls;

namespace TorteTix.App.Views.Controls;

public partial class BelegArbeitsbereich : UserControl
{
    public BelegArbeitsbereich() => InitializeComponent();
}
