using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace TorteTix.App.Views;

/// <summary>
/// Haftet an einem Eingabefeld, dessen Beschriftung als Text darüber steht.
///
/// Die verwendete Steuerung trägt diesen Text als Kopfzeile. Die Hilfstechnik
/// liest ihn jedoch nicht von selbst mit, wenn das Eingabefeld hinter der
/// Kopfzeile steckt: Sie findet dann keinen Namen und meldet das Feld als unbenannt.
///
/// Damit Hilfstechniken das Feld benennen können, schreibt diese Marke die
/// Kopfzeile in den Namen des Eingabefelds. Das geschieht im geladenen
/// Zustand — zuvor stünden die Steuerungen noch nicht vollständig zur Verfügung.
/// Steht bereits ein Name dort, bleibt er unverändert.
/// </summary>
public static class Barrierefreiheit
{
    /// <summary>
    /// Marke: Die Kopfzeile dieser Steuerung wird zur Beschriftung ihres Inhalts.
    /// </summary>
    public static readonly DependencyProperty KopfAlsNameProperty =
        DependencyProperty.RegisterAttached(
            "KopfAlsName",
            typeof(bool),
            typeof(Barrierefreiheit),
            new PropertyMetadata(false, OnKopfAlsNameChanged));

    public static bool GetKopfAlsName(DependencyObject element) =>
        (bool)element.GetValue(KopfAlsNameProperty);

    public static void SetKopfAlsName(DependencyObject element, bool wert) =>
        element.SetValue(KopfAlsNameProperty, wert);

    private static void OnKopfAlsNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Only a headered content control with the value switched to true is handled; resetting to
        // false does not undo an applied name.
        if (d is not HeaderedContentControl feld || e.NewValue is not (true))
            return;

        // Loaded can fire more than once, for example after re-entering the visual tree, and the
        // name check below keeps repeated runs harmless.
        feld.Loaded += (_, _) => Uebernehmen(feld);
    }

    private static void Uebernehmen(HeaderedContentControl feld)
    {
        // Only a plain string header is used as a name; any other header object or content that is
        // not a DependencyObject leaves the field unchanged.
        if (feld.Header is not string beschriftung || feld.Content is not DependencyObject inhalt)
            return;

        // An explicitly set name takes precedence and is never overwritten.
        if (!string.IsNullOrEmpty(AutomationProperties.GetName(inhalt)))
            return;

        AutomationProperties.SetName(inhalt, beschriftung);
    }
}
