using TorteTix.Application.Belege;
using TorteTix.Domain.Belege;

namespace TorteTix.App.ViewModels.Belege;

public abstract partial class BelegeViewModel
{
    /// <summary>Filteroption der Belegliste – die erste Option der abgeleiteten Klasse ist der Standard.</summary>
    public sealed record Belegfilter(string Text, Func<BelegListenEintrag, bool> Passt)
    {
        /// <summary>
        /// The combo box shows the text, not the record's generated representation.
        /// </summary>
        public override string ToString() => Text;
    }
}
