/*
 * Serves the PNG tiles of one folder to a local web page over HTTP on the loopback address.
 * StartAsync finds a free port, starts an HttpListener on it and runs ServeAsync in the
 * background. ServeAsync then accepts requests one at a time and hands each to Respond until Stop
 * ends the listener. Respond maps the URL path onto a file under the tiles folder and answers 200
 * with the file's bytes, or 404.
 */
using System.Net;
using System.Net.Sockets;

namespace CyneTra.AquaView;

/// <summary>
/// Serves a terrain cache's tiles/{z}/{x}/{y}.png files over HTTP on the loopback address, on a free
/// port, so the page can load them as a raster source. Only GET of files inside the tiles folder is
/// answered.
/// </summary>
internal sealed class TerrainTileHttpServer
{
    private readonly string _tilesPath;
    private HttpListener? _listener;

    public TerrainTileHttpServer(string tilesPath)
    {
        // Kept as a full path so that Respond can compare it by prefix with the full path of each
        // request.
        _tilesPath = Path.GetFullPath(tilesPath);
    }

    /// <summary>
    /// Starts listening and returns the base URL ("http://127.0.0.1:port/") that tile paths such as
    /// "12/345/678.png" are appended to.
    /// </summary>
    public Task<string> StartAsync()
    {
        // Port 0 lets the system pick a free loopback port, and the probe is stopped again before
        // the HttpListener binds that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        var baseUrl = $"http://127.0.0.1:{port}/";
        var listener = new HttpListener();
        listener.Prefixes.Add(baseUrl);
        listener.Start();
        _listener = listener;
        // The serve loop runs in the background and is not awaited, so StartAsync returns as soon
        // as the listener is started.
        _ = Task.Run(() => ServeAsync(listener));
        return Task.FromResult(baseUrl);
    }

    public void Stop()
    {
        var listener = _listener;
        // _listener is cleared first, so a second Stop does nothing.
        _listener = null;
        if (listener is null)
        {
            return;
        }

        try
        {
            listener.Stop();
            listener.Close();
        }
        catch (ObjectDisposedException)
        {
        }
    }

    private async Task ServeAsync(HttpListener listener)
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception ex) when (ex is HttpListenerException or ObjectDisposedException or InvalidOperationException)
            {
                // Once the listener is stopped or closed, GetContextAsync throws one of these
                // exceptions and the loop ends.
                return;
            }

            try
            {
                Respond(context);
            }
            catch (Exception ex) when (ex is HttpListenerException or IOException)
            {
            }
            finally
            {
                // The response is always closed, even when Respond threw, so the client is never
                // left waiting.
                context.Response.Close();
            }
        }
    }

    private void Respond(HttpListenerContext context)
    {
        var response = context.Response;
        response.Headers["Access-Control-Allow-Origin"] = "*";
        response.Headers["Cache-Control"] = "no-cache";
        // The path is unescaped and its leading slash removed, so "/12/345/678.png" becomes
        // "12/345/678.png".
        var relative = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
        var fullPath = Path.GetFullPath(Path.Combine(_tilesPath, relative.Replace('/', Path.DirectorySeparatorChar)));
        // The resolved path must lie inside the tiles folder (case-insensitive). A path such as
        // "../x.png" resolves outside it and gets 404, as do methods other than GET and files that
        // do not exist.
        if (context.Request.HttpMethod != "GET"
            || !fullPath.StartsWith(_tilesPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)
            || !File.Exists(fullPath))
        {
            response.StatusCode = 404;
            return;
        }

        var bytes = File.ReadAllBytes(fullPath);
        response.StatusCode = 200;
        response.ContentType = EmbeddedWebAssetManifest.GetContentType(fullPath);
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes, 0, bytes.Length);
    }
}
