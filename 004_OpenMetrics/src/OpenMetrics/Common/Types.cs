using System;
using System.Collections.Concurrent;
using System.Threading;

/// <summary>
///     Category of an error answer (<see cref="ErrorResponse"/>), mapped to an HTTP status by StatusCodeMapping.
/// </summary>
internal enum ErrorCategory
{
    ValidationError,
    UnknownError,
    QueueDoesNotExist,
    AccessDenied,
    AutorizationError
}

internal enum SortDirection
{
    Ascending,
    Descending
}

internal sealed class UserInfo
{
    public UserInfo(string id, string name)
    {
        Id = id;
        Name = name;
    }

    public string Id { get; }

    public string Name { get; }
}

/// <summary>
///     FNV-1a hash of the values' hash codes.
/// </summary>
internal static class FnvHasher
{
    public static int ComputeHash(object[] values)
    {
        unchecked
        {
            uint hash = 2166136261;
            foreach (var value in values)
            {
                int code = value?.GetHashCode() ?? 0;
                for (int i = 0; i < 4; i++)
                {
                    hash = (hash ^ (byte)(code >> (8 * i))) * 16777619;
                }
            }
            return (int)hash;
        }
    }
}

/// <summary>
///     Values gathered for the current request; logged as one scope.
/// </summary>
internal sealed class RequestScope : ConcurrentDictionary<string, object>
{
}

internal static class ScopeStore
{
    private static readonly AsyncLocal<RequestScope> Current = new AsyncLocal<RequestScope>();

    public static RequestScope GetCurrent() => Current.Value;

    public static void SetCurrent(RequestScope scope) => Current.Value = scope;

    /// <summary>
    ///     Returned where the values went into the current scope and nothing is to be closed.
    /// </summary>
    public sealed class EmptyScope : IDisposable
    {
        public static readonly EmptyScope Instance = new EmptyScope();

        public void Dispose()
        {
        }
    }
}

internal static class DisposableJoiner
{
    public static IDisposable Join(IDisposable first, IDisposable second) => new Joined(first, second);

    private sealed class Joined : IDisposable
    {
        private readonly IDisposable _first;
        private readonly IDisposable _second;

        public Joined(IDisposable first, IDisposable second)
        {
            _first = first;
            _second = second;
        }

        public void Dispose()
        {
            _second?.Dispose();
            _first?.Dispose();
        }
    }
}
