/*
 * Names SIP response statuses with their numeric codes as values. Casting a received status number
 * to this enum therefore gives a readable name.
 */
namespace DataModels.Enums;

public enum SipResponseCode
{
    /// <summary>
    /// Codes follow the SIP classes, where 1xx is provisional, 2xx success, 3xx redirect, 4xx
    /// client, 5xx server and 6xx global failure. Integer division gives the class, for example 486
    /// / 100 = 4.
    /// </summary>
    Trying = 100,
    Ringing = 180,
    SessionProgress = 183,
    Ok = 200,
    Accepted = 202,
    MovedPermanently = 301,
    MovedTemporarily = 302,
    BadRequest = 400,
    Unauthorized = 401,
    Forbidden = 403,
    NotFound = 404,
    MethodNotAllowed = 405,
    RequestTimeout = 408,
    Gone = 410,
    RequestEntityTooLarge = 413,
    RequestUriTooLong = 414,
    UnsupportedMediaType = 415,
    TemporarilyUnavailable = 480,
    CallTransactionDoesNotExist = 481,
    LoopDetected = 482,
    TooManyHops = 483,
    AddressIncomplete = 484,
    Ambiguous = 485,
    BusyHere = 486,
    RequestTerminated = 487,
    NotAcceptableHere = 488,
    BadEvent = 489,
    RequestPending = 491,
    Undecipherable = 493,
    InternalServerError = 500,
    NotImplemented = 501,
    BadGateway = 502,
    ServiceUnavailable = 503,
    ServerTimeout = 504,
    VersionNotSupported = 505,
    MessageTooLarge = 513,
    BusyEverywhere = 600,
    Decline = 603,
    DoesNotExistAnywhere = 604,
    NotAcceptable = 606
}
