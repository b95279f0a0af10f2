/*
 * Shared page for two cases that differ only in title and view model. The constructor sets the
 * title, makes the view model the data context and uses a new BelegArbeitsbereich as content,
 * which inherits that context. Showing either page runs the view model's BeimAnzeigenAsync;
 * leaving does nothing.
 */
using System.Threading.Tasks;
using System.Windows.Controls;
using TorteTix.App.ViewModels.Belege;
using TorteTix.App.Views.Controls;
using Wpf.Ui.Abstractions.Controls;

namespace TorteTix.App.Views.Pages;

/// <summary>Gemeinsame Seite für Rechnungen und Angebote.</summary>
public abstract class BelegSeite : Page, INavigationAware
{
    private readonly BelegeViewModel _viewModel;

    protected BelegSeite(BelegeViewModel viewModel, string titel)
    {
        _viewModel = viewModel;
        Title = titel;
        DataContext = viewModel;
        Content = new BelegArbeitsbereich();
        ScrollViewer.SetCanContentScroll(this, false);
    }

    public Task OnNavigatedToAsync() => _viewModel.BeimAnzeigenAsync();

    public Task OnNavigatedFromAsync() => Task.CompletedTask;
}

public sealed class RechnungenPage : BelegSeite
{
    public RechnungenPage(RechnungenViewModel viewModel) : base(viewModel, "Rechnungen")
    {
    }
}

public sealed class AngebotePage : BelegSeite
{
    public AngebotePage(AngeboteViewModel viewModel) : base(viewModel, "Angebote")
    {
    }
}
