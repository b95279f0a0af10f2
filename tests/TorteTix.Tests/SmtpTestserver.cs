/*
 * Starts a local SMTP server for the mail tests by running the Python aiosmtpd module as a child
 * process and gathers everything it prints, so tests can check recipients and content as text. The
 * constructor finds a free port, starts the process, and blocks until the server reports that it
 * is listening. Reading the output and waiting for messages both poll the shared buffer.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace TorteTix.Tests;

/// <summary>Debians aiosmtpd auf einem freien Port von 127.0.0.1; sammelt, was der Server ausgibt.</summary>
internal sealed class SmtpTestserver : IDisposable
{
    private readonly Process _prozess;
    private readonly StringBuilder _ausgabe = new();
    private bool _beendet;

    public int Port { get; }

    public SmtpTestserver()
    {
        // Binding to port 0 lets the OS choose a free port. The listener is stopped right away so
        // the child process can bind to that port.
        var suche = new TcpListener(IPAddress.Loopback, 0);
        suche.Start();
        Port = ((IPEndPoint)suche.LocalEndpoint).Port;
        suche.Stop();

        // -l sets the listen address, and -d gives debug output that contains the recipients and
        // the message text.
        var start = new ProcessStartInfo("/usr/bin/python3", $"-m aiosmtpd -n -d -l 127.0.0.1:{Port}")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        // Unbuffered Python output sends lines out as they are written, so the wait for the
        // listening message does not stall.
        start.Environment["PYTHONUNBUFFERED"] = "1";
        _prozess = Process.Start(start)!;
        // Both handlers run on reader threads, so every access to the buffer is locked.
        _prozess.OutputDataReceived += (_, e) => { lock (_ausgabe) _ausgabe.AppendLine(e.Data); };
        _prozess.ErrorDataReceived += (_, e) => { lock (_ausgabe) _ausgabe.AppendLine(e.Data); };
        _prozess.BeginOutputReadLine();
        _prozess.BeginErrorReadLine();
        WarteBis(() => Ausgabe.Contains("Server is listening"), "aiosmtpd startet nicht");
    }

    public string Ausgabe { get { lock (_ausgabe) return _ausgabe.ToString(); } }

    /// <summary>Wartet, bis der Server die Nachricht vollständig ausgegeben hat.</summary>
    public string Nachrichten(int anzahl = 1)
    {
        // n "END MESSAGE" markers split the text into n + 1 parts. With anzahl 1 the wait ends
        // after the first complete message.
        WarteBis(() => Ausgabe.Split("END MESSAGE").Length > anzahl, "keine Nachricht angekommen");
        return Ausgabe;
    }

    private static void WarteBis(Func<bool> bedingung, string fehler)
    {
        // The condition is polled every 50 ms for up to 20 seconds, then a TimeoutException
        // carrying the given text is thrown.
        var ende = DateTime.UtcNow.AddSeconds(20);
        while (!bedingung())
        {
            if (DateTime.UtcNow > ende) throw new TimeoutException(fehler);
            Thread.Sleep(50);
        }
    }

    /// <summary>Hält den Server an; ein zweiter Aufruf tut nichts.</summary>
    public void Dispose()
    {
        if (_beendet) return;
        _beendet = true;
        // Tests call Dispose early to simulate a missing server, and the class calls it again at
        // cleanup; the flag makes the second call do nothing.
        if (!_prozess.HasExited) _prozess.Kill(entireProcessTree: true);
        _prozess.WaitForExit();
        _prozess.Dispose();
    }
}
