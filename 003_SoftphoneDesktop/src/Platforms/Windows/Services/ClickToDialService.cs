/*
 * Runs a local HTTP endpoint on Windows that turns requests from browsers or local tools into dial
 * events for the app. StartAsync binds an HttpListener to localhost on the chosen port and starts
 * a background loop. That loop accepts each connection and hands it to HandleRequestAsync on its
 * own task. Each request passes an origin check, gets CORS headers, and is routed to the dial or
 * status handler, or answered with 404. StopAsync cancels the token, closes the listener so the
 * loop's pending accept fails, and waits for the loop to finish.
 */
using System;
using System.IO;
using System.Net;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Softphone.Desktop.Services.Interfaces;

namespace Softphone.Desktop.Platforms.Windows.Services
{
    /// <summary>
    /// Windows implementation of click-to-dial HTTP listener service
    /// </summary>
    public class ClickToDialService : IClickToDialService
    {
        /// <summary>
        /// Optional; every log call goes through ?. so the service works with no logger.
        /// </summary>
        private readonly ILogger<ClickToDialService>? _logger;
        /// <summary>
        /// Assigned only after Start succeeds and nulled by StopAsync; the listen loop rereads it
        /// on each pass, so a null ends the loop.
        /// </summary>
        private HttpListener? _httpListener;
        /// <summary>
        /// The token source and the loop task exist from a successful StartAsync until StopAsync;
        /// the token goes to the loop and to each request task.
        /// </summary>
        private CancellationTokenSource? _cancellationTokenSource;
        private Task? _listenerTask;
        /// <summary>
        /// Guards both StartAsync and StopAsync, so a second start is a no-op and a stop before any
        /// start returns at once.
        /// </summary>
        private bool _isRunning;

        public bool IsRunning => _isRunning;
        public int Port => _port;

        /// <summary>
        /// Raised only for dial requests with a non-blank phone number, and posted to the main
        /// thread, so the HTTP reply does not wait for subscribers.
        /// </summary>
        public event EventHandler<DialRequestEventArgs>? DialRequestReceived;

        /// <summary>
        /// Port reports this value before StartAsync runs; StartAsync overwrites it with its
        /// argument even if binding then fails.
        /// </summary>
        private int _port = 8787; // Default port for click-to-dial

        public ClickToDialService(ILogger<ClickToDialService>? logger = null)
        {
            _logger = logger;
        }

        /// <summary>
        /// Completes synchronously: binding happens inline and the loop runs detached, so a Start
        /// failure reaches the caller as a thrown exception rather than as a faulted task.
        /// </summary>
        public Task StartAsync(int port)
        {
            if (_isRunning)
            {
                _logger?.LogWarning("Click-to-dial service already running on port {Port}", _port);
                return Task.CompletedTask;
            }

            HttpListener? httpListenerInstance = null;
            try
            {
                _port = port;
                _cancellationTokenSource = new CancellationTokenSource();

                httpListenerInstance = new HttpListener();

                // Using "localhost" is intentional: the listener is user-interactive and non-admin.
                httpListenerInstance.Prefixes.Add($"http://localhost:{_port}/");
                // Binding happens here, so a port already in use throws at this point and the
                // catch below unwinds.
                httpListenerInstance.Start();

                // The fields are set only after Start succeeds, so a failed start never leaves a
                // half-built listener in _httpListener.
                _httpListener = httpListenerInstance;
                _isRunning = true;
                _logger?.LogInformation("Click-to-dial HTTP listener started on port {Port}", _port);

                // Start listening in background
                _listenerTask = Task.Run(() => ListenForRequestsAsync(_cancellationTokenSource.Token));
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Failed to start click-to-dial service on port {Port}", port);
                _isRunning = false;

                // Ensure listener is stopped/closed to avoid a partially-started listener.
                if (httpListenerInstance != null)
                {
                    try
                    {
                        httpListenerInstance.Stop();
                        httpListenerInstance.Close();
                    }
                    catch
                    {
                        // Ignore cleanup errors
                    }
                }

                // The token source was created before the failure, so it is disposed here; the
                // bare rethrow keeps the original exception for the caller.
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = null;
                throw;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Does nothing unless the service is running; any error during shutdown is logged rather
        /// than thrown.
        /// </summary>
        public async Task StopAsync()
        {
            if (!_isRunning)
                return;

            try
            {
                _logger?.LogInformation("Stopping click-to-dial service");

                // Cancelling first makes the loop's condition false as soon as its pending accept
                // returns or fails.
                _cancellationTokenSource?.Cancel();

                // Close listener first so GetContextAsync throws and the loop can exit
                _httpListener?.Stop();
                _httpListener?.Close();
                _httpListener = null;

                if (_listenerTask != null)
                {
                    try
                    {
                        // Waits for the accept loop to exit before state is cleared; request tasks
                        // it already started are not awaited.
                        await _listenerTask;
                    }
                    catch (OperationCanceledException)
                    {
                        // Expected when cancellation is triggered
                    }
                }

                // State is reset only after the loop has ended, which lets a later StartAsync run
                // again.
                _listenerTask = null;
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = null;
                _isRunning = false;

                _logger?.LogInformation("Click-to-dial service stopped");
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error stopping click-to-dial service");
            }
        }

        /// <summary>
        /// Loops until the token is cancelled, the field is nulled, or the listener stops
        /// listening.
        /// </summary>
        private async Task ListenForRequestsAsync(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested && _httpListener != null && _httpListener.IsListening)
            {
                try
                {
                    // Each pass waits for one connection; the handler is not awaited, so a slow
                    // request does not hold up the next accept.
                    var context = await _httpListener.GetContextAsync();
                    // If the token is already cancelled when this is scheduled, Task.Run does not
                    // run the handler.
                    _ = Task.Run(() => HandleRequestAsync(context), cancellationToken);
                }
                catch (HttpListenerException ex) when (ex.ErrorCode == 995)
                {
                    // Operation cancelled - expected when shutting down (ERROR_OPERATION_ABORTED = 995)
                    _logger?.LogDebug("Listener stopped");
                    break;
                }
                catch (Exception ex)
                {
                    // Other errors are logged and the loop tries again; after StopAsync the next
                    // condition check sees the null listener and exits.
                    _logger?.LogError(ex, "Error in click-to-dial listener loop");
                }
            }
        }

        /// <summary>
        /// Every path closes the response. Steps run in this order: origin check, CORS headers,
        /// preflight reply, then routing by exact path and method.
        /// </summary>
        private async Task HandleRequestAsync(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;

            try
            {
                _logger?.LogDebug("Received {Method} request to {Url}", request.HttpMethod, request.Url?.PathAndQuery);

                // Restrict CORS to loopback origins only (local click-to-dial clients)
                if (!IsAllowedOrigin(request))
                {
                    // This check runs before the OPTIONS branch, so preflights from non-loopback
                    // pages also get 403 and no CORS headers.
                    response.StatusCode = (int)HttpStatusCode.Forbidden;
                    response.Close();
                    return;
                }
                AddCorsHeaders(request, response);

                // Handle OPTIONS for CORS preflight
                if (request.HttpMethod == "OPTIONS")
                {
                    response.StatusCode = (int)HttpStatusCode.OK;
                    response.Close();
                    return;
                }

                // Parse dial request
                if (request.Url?.AbsolutePath == "/dial" && (request.HttpMethod == "POST" || request.HttpMethod == "GET"))
                {
                    // Both GET and POST reach the dial handler, which chooses between query
                    // parsing and body parsing by method.
                    await HandleDialRequestAsync(request, response);
                }
                else if (request.Url?.AbsolutePath == "/status" && request.HttpMethod == "GET")
                {
                    await HandleStatusRequestAsync(response);
                }
                else
                {
                    // Any other path or method, for example /dial/ with a trailing slash or a POST
                    // to /status, gets a JSON 404.
                    response.StatusCode = (int)HttpStatusCode.NotFound;
                    var errorBytes = System.Text.Encoding.UTF8.GetBytes("{\"error\":\"Not found\"}");
                    response.ContentType = "application/json";
                    await response.OutputStream.WriteAsync(errorBytes, 0, errorBytes.Length);
                    response.Close();
                }
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error handling click-to-dial request");
                try
                {
                    // If headers have already gone out, setting the status or closing can throw;
                    // the inner catch logs that at debug level.
                    response.StatusCode = (int)HttpStatusCode.InternalServerError;
                    response.Close();
                }
                catch (Exception closeEx)
                {
                    _logger?.LogDebug(closeEx, "Response already closed while handling error");
                }
            }
        }

        /// <summary>
        /// Builds a DialRequestEventArgs from a JSON body (POST) or from query aliases (GET), then
        /// replies 200 and raises the event, or replies 400 when no phone number was found.
        /// </summary>
        private async Task HandleDialRequestAsync(HttpListenerRequest request, HttpListenerResponse response)
        {
            try
            {
                DialRequestEventArgs? dialRequest = null;

                // Try to parse JSON body first
                if (request.HttpMethod == "POST" && request.HasEntityBody)
                {
                    // The body is decoded with the request's declared encoding, and the using
                    // block disposes the reader when parsing is done.
                    using (var reader = new StreamReader(request.InputStream, request.ContentEncoding))
                    {
                        var body = await reader.ReadToEndAsync();
                        try
                        {
                            // The body must be a JSON object. Malformed text, an array or a
                            // literal null throws here or at the first lookup and lands in the
                            // catch below, which leaves dialRequest null.
                            var json = JsonSerializer.Deserialize<System.Collections.Generic.Dictionary<string, JsonElement>>(body)!;
                            // GetString throws for non-string values, so a body like
                            // {"phoneNumber": 123} fails parsing and ends in a 400 rather than a
                            // dial.
                            dialRequest = new DialRequestEventArgs
                            {
                                PhoneNumber = json.TryGetValue("phoneNumber", out var phone) ? phone.GetString() ?? string.Empty : string.Empty,
                                ContactName = json.TryGetValue("contactName", out var name) ? name.GetString() : null,
                                ContactEmail = json.TryGetValue("contactEmail", out var email) ? email.GetString() : null,
                                CompanyName = json.TryGetValue("companyName", out var company) ? company.GetString() : null,
                                Notes = json.TryGetValue("notes", out var notes) ? notes.GetString() : null
                            };

                            // Add custom fields
                            var customFields = new System.Collections.Generic.Dictionary<string, string>();
                            // Every other top-level key is kept as text: {"ticket":42} stores
                            // "42", and a nested object keeps its raw JSON form.
                            foreach (var prop in json)
                            {
                                if (prop.Key != "phoneNumber" && prop.Key != "contactName" &&
                                    prop.Key != "contactEmail" && prop.Key != "companyName" && prop.Key != "notes")
                                {
                                    customFields[prop.Key] = prop.Value.ToString();
                                }
                            }
                            // CustomFields stays unset when the body has no extra keys.
                            if (customFields.Count > 0)
                            {
                                dialRequest.CustomFields = customFields;
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger?.LogError(ex, "Error parsing JSON body");
                        }
                    }
                }

                // Try to parse query parameters (GET request)
                if (request.HttpMethod == "GET")
                {
                    // GET ignores any body and reads the fields from query aliases, e.g.
                    // /dial?phone=555&name=Ann fills PhoneNumber and ContactName.
                    var query = request.QueryString;
                    dialRequest = new DialRequestEventArgs
                    {
                        PhoneNumber = GetQueryValue(new[] { "phoneNumber", "phone", "number" }, query) ?? string.Empty,
                        ContactName = GetQueryValue(new[] { "contactName", "name" }, query),
                        ContactEmail = GetQueryValue(new[] { "contactEmail", "email" }, query),
                        CompanyName = GetQueryValue(new[] { "companyName", "company" }, query),
                        Notes = GetQueryValue(new[] { "notes" }, query)
                    };
                }

                // A POST with no body, an unparsable body, or a blank number all end in the 400
                // branch.
                if (dialRequest != null && !string.IsNullOrWhiteSpace(dialRequest.PhoneNumber))
                {
                    _logger?.LogInformation("Dial request received for {PhoneNumber} (Contact: {ContactName})",
                        dialRequest.PhoneNumber, dialRequest.ContactName ?? "Unknown");

                    // Notify the main application on the UI thread
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // Runs later on the UI thread, and subscribers receive the same args
                        // object built above.
                        DialRequestReceived?.Invoke(this, dialRequest);
                    });

                    response.StatusCode = (int)HttpStatusCode.OK;
                    response.ContentType = "application/json";
                    var responseBody = JsonSerializer.Serialize(new { success = true, message = "Dial request received" });
                    var responseBytes = System.Text.Encoding.UTF8.GetBytes(responseBody);
                    await response.OutputStream.WriteAsync(responseBytes, 0, responseBytes.Length);
                }
                else
                {
                    response.StatusCode = (int)HttpStatusCode.BadRequest;
                    response.ContentType = "application/json";
                    var responseBody = JsonSerializer.Serialize(new { success = false, message = "Phone number is required" });
                    var responseBytes = System.Text.Encoding.UTF8.GetBytes(responseBody);
                    await response.OutputStream.WriteAsync(responseBytes, 0, responseBytes.Length);
                }

                response.Close();
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error handling dial request");
                // This catch closes the response itself because the exception does not reach
                // HandleRequestAsync's catch.
                response.StatusCode = (int)HttpStatusCode.InternalServerError;
                response.Close();
            }
        }

        /// <summary>
        /// Replies with the current port and a fixed version string; if writing fails, it only
        /// logs.
        /// </summary>
        private async Task HandleStatusRequestAsync(HttpListenerResponse response)
        {
            try
            {
                response.StatusCode = (int)HttpStatusCode.OK;
                response.ContentType = "application/json";
                var responseBody = JsonSerializer.Serialize(new
                {
                    status = "running",
                    port = _port,
                    appVersion = "1.0.0"
                });
                var responseBytes = System.Text.Encoding.UTF8.GetBytes(responseBody);
                await response.OutputStream.WriteAsync(responseBytes, 0, responseBytes.Length);
                response.Close();
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error handling status request");
            }
        }

        /// <summary>
        /// Echoes the request's own Origin rather than "*", and only when one is sent; by this
        /// point IsAllowedOrigin has limited it to loopback origins.
        /// </summary>
        private static void AddCorsHeaders(HttpListenerRequest request, HttpListenerResponse response)
        {
            var origin = request.Headers["Origin"];
            if (string.IsNullOrWhiteSpace(origin))
            {
                return;
            }

            response.AddHeader("Access-Control-Allow-Origin", origin);
            // The allow-origin value is copied from the request, so Vary: Origin tells caches that
            // the reply differs per Origin.
            response.AddHeader("Vary", "Origin");
            response.AddHeader("Access-Control-Allow-Methods", "GET, POST, OPTIONS");
            response.AddHeader("Access-Control-Allow-Headers", "Content-Type");
        }

        private static bool IsAllowedOrigin(HttpListenerRequest request)
        {
            var origin = request.Headers["Origin"];
            if (string.IsNullOrWhiteSpace(origin))
            {
                // Browsers omit Origin on simple navigations and subresource GETs,
                // so fall back to Referer and Fetch Metadata; non-browser clients send neither.
                var referer = request.Headers["Referer"];
                if (!string.IsNullOrWhiteSpace(referer))
                {
                    return Uri.TryCreate(referer, UriKind.Absolute, out var refererUri) && refererUri.IsLoopback;
                }

                var fetchSite = request.Headers["Sec-Fetch-Site"];
                // A missing header gives null, which is not "cross-site", so non-browser callers
                // pass; "same-origin", "same-site" and "none" pass too.
                return !string.Equals(fetchSite, "cross-site", StringComparison.OrdinalIgnoreCase);
            }

            // An Origin that is not an absolute URI, such as the literal "null" that browsers send
            // for opaque origins, is refused.
            if (!Uri.TryCreate(origin, UriKind.Absolute, out var originUri))
            {
                return false;
            }

            return originUri.IsLoopback;
        }

        /// <summary>
        /// Tries each alias in order: first a direct lookup that must be non-empty, then a scan of
        /// the keys ignoring case. With aliases phoneNumber, phone, number and the query
        /// ?PHONE=555, the first alias finds nothing, then the scan for phone matches PHONE and
        /// returns 555. Returns null when no alias matches.
        /// </summary>
        private static string? GetQueryValue(string[] keys, System.Collections.Specialized.NameValueCollection query)
        {
            foreach (var key in keys)
            {
                var value = query[key];
                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }

                foreach (var actualKey in query.AllKeys)
                {
                    if (actualKey != null && actualKey.Equals(key, StringComparison.OrdinalIgnoreCase))
                    {
                        return query[actualKey];
                    }
                }
            }

            return null;
        }
    }
}
