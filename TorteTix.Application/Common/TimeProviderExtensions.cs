namespace TorteTix.Application.Common;

/// <summary>Das heutige Datum, aber in der lokalen Zeitzone</summary>
internal static class TimeProviderExtensions
{
    /// <summary>
    /// Uses the provider's local time zone, so near midnight the date can differ from the UTC date.
    /// </summary>
    public static DateOnly Heute(this TimeProvider zeit) =>
        DateOnly.FromDateTime(zeit.GetLocalNow().DateTime);
}
