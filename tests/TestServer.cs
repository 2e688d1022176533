/*
 * Picks a free loopback port by starting a TcpListener on port 0, reading its port and stopping
 * it. An HttpListener then takes that port, and a background loop answers one request at a time.
 * Paths are looked up in Files without their leading slash. Files and Answers are read under a
 * lock on Files, the same lock tests take.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

/// <summary>
/// Serves files with a Last-Modified header from 127.0.0.1 on a free port; after Answers successful
/// answers, every request fails with 500.
/// </summary>
sealed class TestServer : IDisposable
{
    private readonly HttpListener m_listener = new HttpListener();
    public readonly Dictionary<string, (byte[] Body, DateTime Modified)> Files = new Dictionary<string, (byte[], DateTime)>();
    /// <summary>
    /// At int.MaxValue, the 500s cannot start within a test.
    /// </summary>
    public int Answers = int.MaxValue;
    public readonly string Url;

    public TestServer()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        m_listener.Prefixes.Add(Url);
        m_listener.Start();
        Task.Run(Serve);
    }
    private async Task Serve()
    {
        while (true)
        {
            HttpListenerContext context = await m_listener.GetContextAsync();
            HttpListenerResponse response = context.Response;
            lock (Files)
            {
                // This is checked before lookup, so once Answers runs out even missing files get
                // 500 instead of 404.
                if (Answers <= 0)
                    response.StatusCode = 500;
                else if (Files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out var file))
                {
                    // Only answers that serve a file use up Answers; 404s do not.
                    Answers--;
                    // "R" gives the RFC 1123 date form HTTP expects. It prints the value as is,
                    // and Modified comes from UtcNow.
                    response.AddHeader("Last-Modified", file.Modified.ToString("R"));
                    response.OutputStream.Write(file.Body);
                }
                else
                    response.StatusCode = 404;
            }
            response.Close();
        }
    }
    public void Dispose()
    {
        m_listener.Close();
    }
}
