/*
 * Follows InnerException links until one is null and returns that innermost exception, or the
 * argument itself.
 */
using System;

internal static class ExceptionExtensions
{
    public static Exception GetRootException(this Exception exception)
    {
        var current = exception;
        while (current.InnerException != null)
            current = current.InnerException;
        return current;
    }
}
