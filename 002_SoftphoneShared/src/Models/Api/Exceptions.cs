using System.Net;

namespace Softphone.Shared.Models.Api;

/// <summary>The API answered with an error status or a body that could not be read.</summary>
public class ApiException : Exception
{
    public HttpStatusCode StatusCode { get; }
    public string? ErrorContent { get; }

    public ApiException(string message, HttpStatusCode statusCode, string? errorContent = null) : base(message)
    {
        StatusCode = statusCode;
        ErrorContent = errorContent;
    }

    public ApiException(string message, HttpStatusCode statusCode, Exception innerException) : base(message, innerException)
    {
        StatusCode = statusCode;
    }
}

/// <summary>The API could not be reached (no connection, timeout).</summary>
public class NetworkException : Exception
{
    public NetworkException(string message, Exception? innerException = null) : base(message, innerException) { }
}

/// <summary>
/// The API refused the credentials (401), or the extension holds none. Derives from the framework's
/// authentication exception, which is what the CRM service catches.
/// </summary>
public class AuthenticationException : System.Security.Authentication.AuthenticationException
{
    public string? ErrorContent { get; }

    public AuthenticationException(string message, string? errorContent = null) : base(message)
    {
        ErrorContent = errorContent;
    }
}

/// <summary>The API refused access to the resource (403).</summary>
public class AuthorizationException : Exception
{
    public string? ErrorContent { get; }

    public AuthorizationException(string message, string? errorContent = null) : base(message)
    {
        ErrorContent = errorContent;
    }
}

/// <summary>The API rejected the request's content (400 with validation errors).</summary>
public class ValidationException : Exception
{
    public Dictionary<string, string[]>? Errors { get; }

    public ValidationException(string message, Dictionary<string, string[]>? errors = null) : base(message)
    {
        Errors = errors;
    }
}

/// <summary>The API has no such resource (404).</summary>
public class NotFoundException : Exception
{
    public string? ErrorContent { get; }

    public NotFoundException(string message, string? errorContent = null) : base(message)
    {
        ErrorContent = errorContent;
    }
}
