using System.Collections.Generic;
using System.Net;

/// <summary>
///     1. bad input or files can't be read - 400 (Bad Request)
///     2. server internal exception, database connection lost - 500 (internal server error)
///     3. new queue returned null (not found exception does not exist) - 404 (Not found)
///     4. there is no rights to read, write or create queue - 403 ( Access denied)
///     5. authenticate on server lost/not valid - 401 (Unauthorized)
/// </summary>
internal static class StatusCodeMapping
{
    /// <summary>
    /// Categories missing from this table fall back to the caller's status code.
    /// </summary>
    private static readonly IReadOnlyDictionary<ErrorCategory, HttpStatusCode> Mappings
        = new Dictionary<ErrorCategory, HttpStatusCode>
        {
            { ErrorCategory.ValidationError, HttpStatusCode.BadRequest },
            { ErrorCategory.UnknownError, HttpStatusCode.InternalServerError },
            { ErrorCategory.QueueDoesNotExist, HttpStatusCode.NotFound },
            { ErrorCategory.AccessDenied, HttpStatusCode.Forbidden },
            { ErrorCategory.AutorizationError, HttpStatusCode.Unauthorized }
        };

    /// <summary>
    /// Returns the mapped status, or other when errorCode has no entry; e.g. ValidationError gives
    /// 400 whatever other is.
    /// </summary>
    public static HttpStatusCode ToHttpStatusCode(this ErrorCategory errorCode, HttpStatusCode other)
    {
        return Mappings.TryGetValue(errorCode, out var mappedCode) ? mappedCode : other;
    }
}
