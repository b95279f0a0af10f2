/*
 * Contract for asynchronously sending one MailNachricht through the given SmtpZugang, with
 * cancellation support.
 */
namespace TorteTix.Application.Abstractions;

public interface IMailVersand
{
	Task SendenAsync(MailNachricht nachricht, SmtpZugang zugang, CancellationToken ct = default);
}
