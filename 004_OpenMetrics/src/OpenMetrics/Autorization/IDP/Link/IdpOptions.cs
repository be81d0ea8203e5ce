/*
 * Holds a Uri that only code inside the assembly can set, plus a two-minute handler lifetime.
 */
using System;

namespace CyneRex.OpenMetrics.Autorization;

public class IdPOptions
{
    private Uri _uri;
    internal TimeSpan handlerLifetime = TimeSpan.FromMinutes(2);

    public Uri Uri => _uri;

    internal void SetUri(Uri uri) => _uri = uri;
}
