using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;

/// <summary>
///     Provides extension methods for <see cref="ILogger"/> that allow for
///     temporary enrichment of logging scopes with additional context.
/// </summary>
/// <remarks>
///     These methods wrap <c>ILogger.BeginScope</c> and are intended to reduce boilerplate
///     when attaching structured log properties (e.g. correlation IDs, user IDs, method context)
///     to a block of logging statements.
/// 
///     If no active <see cref="RequestScope"/> is found, a warning is logged to notify
///     the developer that their logs may not be contextual.
/// 
///     Example:
///     <code>
///     using var _ = logger.BeginScopeWithContext(new[] { ("UserId", (object)userId), ("Method", "UpdateUser") });
///     logger.LogInformation("Updating user info");
///     </code>
/// </remarks>
internal static class LoggerScopeExtensions
{
    /// <summary>
    ///     Begins one logging scope per key-value pair.
    /// 
    ///     Each tuple is passed to <c>BeginScope</c> as a message format with its value as the argument.
    ///     The resulting scopes are combined into a single disposable scope.
    /// </summary>
    /// <param name="logger">The logger instance to extend with additional scope properties.</param>
    /// <param name="values">An array of named values to attach to the scope.</param>
    /// <returns>A disposable combining all started logger scopes.</returns>
    public static IDisposable BeginScopes(this ILogger logger, (string, object)[] values)
    {
        var scopes = values
            .Select(kv => logger.BeginScope(kv.Item1, kv.Item2))
            .Aggregate((IDisposable)ScopeStore.EmptyScope.Instance, (a, b) => DisposableJoiner.Join(a, b));

        return scopes;
    }

    /// <summary>
    ///     Creates a new <see cref="RequestScope"/>, registers it as the current one
    ///     and begins a logging scope with it.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    /// <returns>An <see cref="IDisposable"/> representing the log scope.</returns>
    public static IDisposable BeginEmptyScope(this ILogger logger)
    {
        var eventScope = new RequestScope();
        ScopeStore.SetCurrent(eventScope);
        return logger.BeginScope(eventScope);
    }

    /// <summary>
    ///     Enriches the current log context with a single named value.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    /// <param name="method">The name of the value.</param>
    /// <param name="value">The value.</param>
    /// <returns>An <see cref="IDisposable"/> representing the log scope.</returns>
    public static IDisposable BeginNamedScope(this ILogger logger, string method, object value)
    {
        return logger.BeginScopeWithContext(new[] { (method, value) });
    }

    /// <summary>
    ///     Enriches the current log context with additional structured values.
    ///     Values for an existing key are collected into a list unless they are equal.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    /// <param name="values">Key-value pairs representing additional structured log properties.</param>
    /// <returns>An <see cref="IDisposable"/> representing the log scope.</returns>
    public static IDisposable BeginScopeWithContext(this ILogger logger, (string Key, object Value)[] values)
    {
        if (ScopeStore.GetCurrent() == null)
        {
            return BeginScopesWithWarning(logger, values);
        }

        foreach (var (key, value) in values)
        {
            ScopeStore.GetCurrent().AddOrUpdate(key, value, (_, existing) =>
            {
                if (existing == value || existing?.ToString() == value?.ToString())
                {
                    return existing;
                }

                if (existing is List<object> list)
                {
                    list.Add(value);
                    return existing;
                }

                return new List<object> { existing, value };
            });
        }

        return ScopeStore.EmptyScope.Instance;
    }

    private static IDisposable BeginScopesWithWarning(ILogger logger, (string, object)[] values)
    {
        var scopes = BeginScopes(logger, values);
        logger.LogWarning(ResourceLoader.GetString(1226881391));

        return scopes;
    }
}
