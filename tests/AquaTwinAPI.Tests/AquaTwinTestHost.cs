/*
 * Builds a test server the way the add-in joins AquaTwinAPI's ports, and talks to it over HTTP.
 * StartAsync or StartGatedAsync takes a free loopback port and builds the catalog, gateways and
 * application ports around one AccessOptions. It then starts AquaTwinMcpHttpServer and runs the
 * MCP initialize handshake, which must yield a session id. After that, CallToolAsync wraps each
 * tool call in a JSON-RPC tools/call request. PostAsync sends it with the session headers and
 * unwraps a plain JSON body or an event-stream body. The nested TwinSetsCatalog, ImportRunner and
 * ProjectContext answer for the host application.
 */
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.AiAccess;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.Capabilities.Configuration;
using AquaTwinAPI.ApiSurface.HostInteraction;
using AquaTwinAPI.Domain.AquaView;
using AquaTwinAPI.Domain.MapDisplay;
using AquaTwinAPI.ApiSurface.Read;
using AquaTwinAPI.Domain.Model;
using AquaTwinAPI.Domain.Water;
using CyneTra.Mcp.Server;
using CyveVel.Agent.Contracts;
using Xunit;

namespace AquaTwinAPI.Tests;

/// <summary>
/// Starts the MCP server on a free loopback port with AquaTwinAPI's own application ports, joined
/// the way the add-in's composition joins them, and speaks plain streamable HTTP to it.
/// </summary>
internal sealed class AquaTwinTestHost : IAsyncDisposable
{
    /// <summary>
    /// Given to the access options, the ports and the read gateway, so every layer agrees on the
    /// host kind the server reports.
    /// </summary>
    internal const string HostKind = "arcgis";

    private readonly HttpClient _client = new();
    /// <summary>
    /// Tool calls take ids from 1 upward; the initialize request carries its own id 0.
    /// </summary>
    private int _nextId = 1;

    private AquaTwinTestHost(AquaTwinMcpHttpServer server, int port, CapabilityCatalog catalog)
    {
        Server = server;
        Catalog = catalog;
        // Requests go to the /mcp path on IPv4 loopback, the same address FreePort probed.
        Endpoint = $"http://127.0.0.1:{port}/mcp";
    }

    internal AquaTwinMcpHttpServer Server { get; }

    internal CapabilityCatalog Catalog { get; }

    internal string Endpoint { get; }

    /// <summary>
    /// Null until the reply to initialize carries Mcp-Session-Id; PostAsync sets it once and never
    /// replaces it.
    /// </summary>
    internal string? SessionId { get; private set; }

    /// <summary>
    /// The capability providers of 011 that stand without the asset and model modules.
    /// </summary>
    internal static ICapabilityProvider[] Providers() =>
    [
        new TwinSetsCatalogReadCapabilityProvider(),
        new TwinSetsActionCapabilityProvider(),
        new TwinBuilderInpImportActionCapabilityProvider(),
        new TwinBuilderInteractionCapabilityProvider(),
        new DigitalTwinMapDisplayActionCapabilityProvider(),
        new FireFlowCapacityCurveActionCapabilityProvider(),
        new DashboardInteractionCapabilityProvider(),
        new Sewer2DFloodViewerInteractionCapabilityProvider(),
    ];

    /// <summary>
    /// Every call makes a new AccessOptions, so the RuntimeGate that StartGatedAsync sets stays on
    /// that host's own copy.
    /// </summary>
    internal static AccessOptions Access(AiAutomationMode mode) => new() { AutomationMode = mode, HostKind = HostKind };

    internal static async Task<AquaTwinTestHost> StartAsync(AiAutomationMode mode, HostProjectContextSnapshot project, ITwinBuilderInpImportActionRunner? importRunner = null)
    {
        var port = FreePort();
        var access = Access(mode);
        var catalog = new CapabilityCatalog(Providers(), access);
        // Only the API-only adapter is registered, so an interaction that needs a host adapter
        // answers hostAdapterNotRegistered.
        var interactions = new HostInteractionGateway(
            [new ApiOnlyHostInteractionAdapter(catalog)],
            catalog,
            access);
        // Every port shares this catalog and access, so discovery, reads, actions and interactions
        // judge a capability's availability the same way. The reads have only the Twin Sets
        // catalog handler. Without a runner from the caller, the import uses a new ImportRunner
        // that the test cannot see.
        var ports = new AquaTwinApplicationPorts(
            new ProjectStatusApplicationPort(new ProjectContext(project), HostKind, "Test host", access),
            new CapabilityApplicationPort(catalog),
            new ReadApplicationPort(new ReadGateway([new TwinSetsCatalogReadHandler(new TwinSetsCatalog(project))], HostKind), catalog, HostKind),
            new ActionApplicationPort(new ActionGateway([new TwinBuilderInpImportActionHandler(importRunner ?? new ImportRunner())], catalog, new ActionJobRegistry(), access)),
            new InteractionApplicationPort(interactions, HostKind));
        return await StartServerAsync(ports, port, catalog);
    }

    /// <summary>
    /// The server as the add-in composes it: the first-party catalog, read gateway and action
    /// handlers from AquaTwinAPI's factories, behind the licence gate (AuthoritativeCapabilityRuntimeGate).
    /// </summary>
    internal static async Task<AquaTwinTestHost> StartGatedAsync(AiAutomationMode mode, HostProjectContextSnapshot project, ITwinBuilderInpImportActionRunner importRunner)
    {
        var port = FreePort();
        var access = Access(mode);
        // The gate gets the project name through a delegate; a null name reaches it as an empty
        // string.
        access.RuntimeGate = new AuthoritativeCapabilityRuntimeGate(() => project.ProjectName ?? string.Empty);
        // The factory gets the access that now carries the gate, along with the same providers
        // StartAsync uses.
        var catalog = CapabilityCatalogFactory.CreateCatalog(access, Providers());
        var reads = ReadGatewayFactory.CreateArcGis([new TwinSetsCatalogReadHandler(new TwinSetsCatalog(project))]);
        // The factory's default handlers are joined by an import handler over the given runner,
        // whose counters the gated tests read.
        var actions = new ActionGateway([.. ActionGatewayFactory.CreateDefaultHandlers(), new TwinBuilderInpImportActionHandler(importRunner)], catalog, new ActionJobRegistry(), access);
        var ports = new AquaTwinApplicationPorts(
            new ProjectStatusApplicationPort(new ProjectContext(project), HostKind, "Test host", access),
            new CapabilityApplicationPort(catalog),
            new ReadApplicationPort(reads, catalog, HostKind),
            new ActionApplicationPort(actions),
            new InteractionApplicationPort(new HostInteractionGateway([new ApiOnlyHostInteractionAdapter(catalog)], catalog, access), HostKind));
        return await StartServerAsync(ports, port, catalog);
    }

    private static int FreePort()
    {
        ServicePointManager.DefaultConnectionLimit = 100;
        // Binding port 0 lets the system choose a free port, which is read back and released for
        // the server to take.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private static async Task<AquaTwinTestHost> StartServerAsync(AquaTwinApplicationPorts ports, int port, CapabilityCatalog catalog)
    {
        var server = new AquaTwinMcpHttpServer(ports, port);
        var started = await server.TryStartAsync();
        // A failed start becomes an exception carrying the server's message, so the test fails at
        // setup.
        if (!started.IsSuccess)
        {
            throw new InvalidOperationException(started.ErrorMessage);
        }

        var host = new AquaTwinTestHost(server, port, catalog);
        // The handshake must come before any tool call, since PostAsync sends session headers only
        // once initialize has set SessionId.
        await host.InitializeAsync();
        return host;
    }

    /// <summary>
    /// Calls a tool and returns the JSON document the port answered with.
    /// </summary>
    internal async Task<JsonElement> CallToolAsync(string name, object arguments)
    {
        // Each call takes the next id, so no id repeats within one host.
        var id = _nextId++;
        // @params escapes the C# keyword to give the JSON-RPC params member; arguments is
        // serialized as given, so an anonymous object becomes the tool's argument object.
        var request = JsonSerializer.Serialize(new
        {
            jsonrpc = "2.0",
            id,
            method = "tools/call",
            @params = new { name, arguments }
        });
        var message = await PostAsync(request);
        // If the answer carries an error instead of a result, GetProperty throws, so a failed call
        // surfaces as an exception and not as a value.
        var result = message.GetProperty("result");
        return result.GetProperty("structuredContent");
    }

    internal async Task<JsonElement> PostAsync(string json)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, Endpoint)
        {
            Content = new StringContent(json, Encoding.UTF8, "application/json"),
        };
        // Streamable HTTP asks the client to accept both JSON and an event stream; the server
        // chooses which one it sends.
        request.Headers.Accept.ParseAdd("application/json");
        request.Headers.Accept.ParseAdd("text/event-stream");
        // The initialize request itself goes out without session headers; later requests always
        // carry them.
        if (SessionId is not null)
        {
            request.Headers.Add("Mcp-Session-Id", SessionId);
            // The same protocol version the initialize request asked for.
            request.Headers.Add("MCP-Protocol-Version", "2025-11-25");
        }

        var response = await _client.SendAsync(request);
        // The id is taken from the first response that carries one, which is the reply to
        // initialize.
        if (SessionId is null && response.Headers.TryGetValues("Mcp-Session-Id", out var values))
        {
            SessionId = values.Single();
        }

        var body = await response.Content.ReadAsStringAsync();
        // An event-stream body is split into lines, and the text after the last "data:" prefix is
        // the message: a body of "event: message" then "data: {...}" gives "{...}". Any other
        // content type is parsed whole.
        var payload = response.Content.Headers.ContentType?.MediaType == "text/event-stream"
            ? body.Split('\n').Where(line => line.StartsWith("data:", StringComparison.Ordinal)).Select(line => line.Substring(5).Trim()).LastOrDefault()
            : body;
        // An empty body, or a stream with no data line, gives a default JsonElement (ValueKind
        // Undefined) instead of a parse error.
        return string.IsNullOrEmpty(payload) ? default : JsonDocument.Parse(payload).RootElement.Clone();
    }

    private async Task InitializeAsync()
    {
        await PostAsync("""{"jsonrpc":"2.0","id":0,"method":"initialize","params":{"protocolVersion":"2025-11-25","capabilities":{},"clientInfo":{"name":"test","version":"1"}}}""");
        // Without a session id here, later calls would go out with no session, so setup fails at
        // once.
        Assert.NotNull(SessionId);
        // The initialized notification has no id and expects no result; it completes the handshake
        // before any tool call.
        await PostAsync("""{"jsonrpc":"2.0","method":"notifications/initialized"}""");
    }

    public async ValueTask DisposeAsync()
    {
        _client.Dispose();
        await Server.DisposeAsync();
    }

    /// <summary>
    /// The host's side: the open project's Twin Sets catalog, holding no sets yet.
    /// </summary>
    internal sealed class TwinSetsCatalog(HostProjectContextSnapshot snapshot) : ITwinSetsCatalogReadAdapter
    {
        /// <summary>
        /// Echoes the snapshot and the paging options and lists no sets; null snapshot fields come
        /// out as empty strings.
        /// </summary>
        public TwinSetsCatalogReadResult Read(TwinSetsCatalogReadOptions options, CancellationToken cancellationToken) => new()
        {
            ProjectDisplayName = snapshot.ProjectName ?? string.Empty,
            ActiveScenario = snapshot.ActiveScenario ?? string.Empty,
            AuthoritativeDomain = snapshot.AssetCategory ?? string.Empty,
            View = options.View,
            Offset = options.Offset,
            Limit = options.Limit
        };
    }

    /// <summary>
    /// The host's side of the .inp import: it reports what it would import, and its run answers
    /// accepted; the calls are counted.
    /// </summary>
    internal sealed class ImportRunner : ITwinBuilderInpImportActionRunner
    {
        /// <summary>
        /// Plain fields that tests read after the gateway calls; the counts only ever grow.
        /// </summary>
        internal int Previews;
        internal int Runs;
        internal TwinBuilderInpImportActionRequest? LastRequest;

        /// <summary>
        /// Counts and records every preview it gets and answers success, with a preview built from
        /// the request's fields; PreparedExecution is a fresh empty object.
        /// </summary>
        public ActionResult Preview(TwinBuilderInpImportActionRequest request)
        {
            Previews++;
            LastRequest = request;
            return ActionResult.Success(TwinBuilderInpImportActionHandler.CapabilityId, "host", new TwinBuilderInpImportPreview
            {
                SourceDisplayPath = request.InpPath,
                SpatialReferenceMode = request.SpatialReferenceMode,
                SpatialReferenceWkid = request.SpatialReferenceWkid,
                EffectivePolicy = request.ExistingTwinPolicy,
                PreparedExecution = new object()
            });
        }

        /// <summary>
        /// Counts the run and answers with the path the prepared preview recorded, so the result
        /// shows which preview the run used.
        /// </summary>
        public ActionResult Run(TwinBuilderInpImportActionRequest request, TwinBuilderInpImportPreview preparedPreview, ExecutionStartAuthorization executionStart, ActionJobContext jobContext)
        {
            Runs++;
            return ActionResult.Success(TwinBuilderInpImportActionHandler.CapabilityId, "host", new { imported = preparedPreview.SourceDisplayPath });
        }

        /// <summary>
        /// Status and cancel are not exercised, so both answer notSupported.
        /// </summary>
        public ActionResult GetStatus(ActionStatusRequest request) => ActionResult.NotSupported(TwinBuilderInpImportActionHandler.CapabilityId);

        public ActionResult Cancel(ActionCancelRequest request) => ActionResult.NotSupported(TwinBuilderInpImportActionHandler.CapabilityId);
    }

    /// <summary>
    /// The host's side: the project that is open.
    /// </summary>
    private sealed class ProjectContext(HostProjectContextSnapshot snapshot) : IHostProjectContextPort
    {
        /// <summary>
        /// Always answers, at once, with the snapshot it was built with, so the project stays the
        /// same for the whole test.
        /// </summary>
        public ValueTask<HostProjectContextSnapshot> GetCurrentProjectContextAsync(ApplicationCallContext context, CancellationToken cancellationToken) =>
            new(snapshot);
    }
}
