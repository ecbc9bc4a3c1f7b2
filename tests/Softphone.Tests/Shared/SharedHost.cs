/*
 * Test fixture that wires the shared softphone services into a dependency injection container the
 * way the app does. Each host gets a fresh temporary folder and SQLite file. FakePortal is the
 * primary handler of both HTTP clients, and InMemoryStorage replaces platform storage. A test
 * builds one host, may prepare the database file through the constructor callback, registers
 * portal routes, calls SignInAsync when an API needs a token, and resolves services with Get.
 * FakePortal records every request and answers from the most recently registered matching route,
 * so a test can override a route.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Softphone.Shared.Data;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Tests.Shared;

/// <summary>
/// The shared services joined as the desktop MauiProgram joins them, over a temporary SQLite file,
/// an in-memory IStorageService (Essentials Preferences need a host) and a fake portal handler.
/// </summary>
public sealed class SharedHost : IDisposable
{
    /// <summary>
    /// Only the in-process handler answers requests, so nothing listens at this address.
    /// </summary>
    public const string BaseUrl = "http://127.0.0.1:5999";
    public FakePortal Portal { get; } = new();
    public InMemoryStorage Storage { get; } = new();
    public string DbPath { get; }
    public ServiceProvider Services { get; }
    private readonly string _dir;

    /// <summary>
    /// The optional callback receives the database path after the folder exists but before the
    /// container is built, so services see the prepared file.
    /// </summary>
    public SharedHost(Action<string>? prepareDbFile = null)
    {
        // A unique folder per host keeps tests from sharing a database.
        _dir = Path.Combine(Path.GetTempPath(), "softphone-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(_dir);
        DbPath = Path.Combine(_dir, "hostedvoice.db");
        prepareDbFile?.Invoke(DbPath);

        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiSettings:BaseUrl"] = BaseUrl })
            .Build();

        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton<IConfiguration>(configuration);
        // This named client and the typed ApiClient below share the same Portal instance, so all
        // their traffic lands in Portal.Requests.
        services.AddHttpClient(nameof(TokenManager)).ConfigurePrimaryHttpMessageHandler(() => Portal);
        services.AddDbContextFactory<LocalDbContext>(o => o.UseSqlite($"Data Source={DbPath}"));
        services.AddSingleton<IDbInitializationService, DbInitializationService>();
        services.AddSingleton<ISyncService, SyncService>();
        services.AddSingleton<IStorageService>(Storage);
        services.AddSingleton<IApiService, StubApiService>();
        services.AddSingleton<ITokenManager, TokenManager>();
        services.AddHttpClient<IApiClient, ApiClient>().ConfigurePrimaryHttpMessageHandler(() => Portal);
        services.AddSingleton<ISipAccountService, SipAccountService>();
        services.AddSingleton<ICallStateService, CallStateService>();
        services.AddSingleton<ISharedAddressBookService, SharedAddressBookService>();
        // Registered as its concrete class, so tests resolve ContactsService itself rather than an
        // interface.
        services.AddSingleton<ContactsService>();
        Services = services.BuildServiceProvider();
    }

    /// <summary>
    /// GetRequiredService throws when a type was not registered.
    /// </summary>
    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>Signs an extension in against the fake portal so the API clients have a token.</summary>
    public async Task<Guid> SignInAsync(Guid? extensionId = null)
    {
        // Each call adds a token route ahead of earlier ones, so calling it again later changes
        // the tokens served.
        Portal.ServeTokens();
        var id = extensionId ?? Guid.NewGuid();
        // Uses the same username, domain and password as the test accounts, and fails the test if
        // sign-in is refused.
        Assert.True(await Get<ITokenManager>().AuthenticateExtensionAsync(id, "201", "pbx.test", "secret"));
        return id;
    }

    public void Dispose()
    {
        Services.Dispose();
        // Pooled SQLite connections can keep the file open, so the pools are cleared before the
        // folder is deleted. An IOException during deletion is ignored so cleanup cannot fail a
        // test.
        SqliteConnection.ClearAllPools();
        try { Directory.Delete(_dir, true); } catch (IOException) { }
    }
}

/// <summary>A portal stand-in inside the test: answers by method and path, records each request.</summary>
public sealed class FakePortal : HttpMessageHandler
{
    /// <summary>
    /// Routes are held newest first, and lookup takes the first match.
    /// </summary>
    private readonly List<(HttpMethod Method, string Path, Func<HttpRequestMessage, string?, HttpResponseMessage> Answer)> _routes = new();
    /// <summary>
    /// Every request is recorded in arrival order, matched or not. Adds are locked because requests
    /// may arrive concurrently.
    /// </summary>
    public List<(HttpMethod Method, string PathAndQuery, string? Body)> Requests { get; } = new();

    public void On(HttpMethod method, string path, Func<HttpRequestMessage, string?, HttpResponseMessage> answer) =>
        _routes.Insert(0, (method, path, answer));

    public void OnJson(HttpMethod method, string path, Func<HttpRequestMessage, object> body) =>
        On(method, path, (r, _) => Json(body(r)));

    public void ServeTokens(string access = "a1", string refresh = "r1", int expiresIn = 3600) =>
        OnJson(HttpMethod.Post, "/api/v1/auth/token",
            _ => new { accessToken = access, refreshToken = refresh, expiresIn, phoneSystemId = PhoneSystemId });

    /// <summary>
    /// The same fixed id is returned by the token route and used in contact and directory fixtures.
    /// </summary>
    public static readonly Guid PhoneSystemId = Guid.Parse("5d3c6a6e-0000-4000-8000-000000000001");

    public static HttpResponseMessage Json(object body, HttpStatusCode status = HttpStatusCode.OK) =>
        new(status) { Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json") };

    public static string? Query(HttpRequestMessage r, string name) =>
        System.Web.HttpUtility.ParseQueryString(r.RequestUri!.Query)[name];

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // The body is read before matching, so the request log and the answer function both
        // receive it.
        var body = request.Content == null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
        lock (Requests)
        {
            Requests.Add((request.Method, request.RequestUri!.PathAndQuery, body));
        }

        // Matching uses AbsolutePath and ignores the query string, so paging is told apart inside
        // the answer. A request with no matching route is still recorded and gets 404.
        var route = _routes.FirstOrDefault(r => r.Method == request.Method && request.RequestUri!.AbsolutePath == r.Path);
        return route.Answer != null ? route.Answer(request, body) : new HttpResponseMessage(HttpStatusCode.NotFound);
    }
}

/// <summary>IStorageService kept in memory (the Preferences/SecureStorage one needs a MAUI host).</summary>
public sealed class InMemoryStorage : IStorageService
{
    /// <summary>
    /// Values are kept as JSON text, so each read deserializes a new object.
    /// </summary>
    private readonly Dictionary<string, string> _values = new();
    private readonly Dictionary<string, string> _secure = new();

    /// <summary>
    /// A missing key yields null.
    /// </summary>
    public Task<T?> GetAsync<T>(string key) where T : class =>
        Task.FromResult(_values.TryGetValue(key, out var json) ? JsonSerializer.Deserialize<T>(json) : null);
    public Task SetAsync<T>(string key, T value) where T : class { _values[key] = JsonSerializer.Serialize(value); return Task.CompletedTask; }
    public Task<bool> RemoveAsync(string key) => Task.FromResult(_values.Remove(key));
    public Task<bool> ContainsKeyAsync(string key) => Task.FromResult(_values.ContainsKey(key));
    public Task ClearAsync() { _values.Clear(); return Task.CompletedTask; }
    public Task<string?> GetSecureAsync(string key) => Task.FromResult(_secure.TryGetValue(key, out var v) ? v : null);
    public Task SetSecureAsync(string key, string value) { _secure[key] = value; return Task.CompletedTask; }
    public Task<bool> RemoveSecureAsync(string key) => Task.FromResult(_secure.Remove(key));
    /// <summary>
    /// The file operations throw NotSupportedException, so a test fails if it reaches them.
    /// </summary>
    public Task<string> SaveFileAsync(string fileName, byte[] data, string? folder = null) => throw new NotSupportedException();
    public Task<byte[]?> ReadFileAsync(string fileName, string? folder = null) => throw new NotSupportedException();
    public Task<bool> DeleteFileAsync(string fileName, string? folder = null) => throw new NotSupportedException();
    public Task<bool> FileExistsAsync(string fileName, string? folder = null) => throw new NotSupportedException();
    public Task<string[]> GetFilesAsync(string? folder = null) => throw new NotSupportedException();
    /// <summary>
    /// All directory queries return the system temp path.
    /// </summary>
    public string GetAppDataDirectory() => Path.GetTempPath();
    public string GetCacheDirectory() => Path.GetTempPath();
    public string GetTempDirectory() => Path.GetTempPath();
    public Task<long> GetCacheSizeAsync() => Task.FromResult(0L);
    public Task ClearCacheAsync() => Task.CompletedTask;
}
