using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Web;
using CyneRex.EventArguments.TrafficMonitor;
using CyneRex.InterfacesLibrary.Enums.Http;
using Global.Browser;

namespace HttpExecutor
{
    public sealed partial class ResourceExecutorZennoLib
    {
        public sealed partial class ResourceExecutorZL
        {
            /// <summary>
            /// Performs the request of Data with the client HttpClientSetting names and fills the results.
            /// </summary>
            public void Execute()
            {
                this.done = false;
                this._start = DateTime.Now;
                int objectId = ++_instanceCounter;
                try
                {
                    if (this.Data.IsAborted)
                    {
                        throw new OperationCanceledException("aborted");
                    }
                    string method = string.IsNullOrEmpty(this.Data.PostData) ? (this.Data.Method ?? "GET") : "POST";
                    string contentType = this.Data.ContentType;
                    byte[] body = this.BuildBody(ref contentType);
                    this.OnRequestTraffic(new RequestNotifyEventArgs(this.Data.TargetAddress, method, string.Join("\r\n", this.Data.Headers)), this.Data);
                    if (GlobalSaveLog)
                    {
                        HttpLog.Write(objectId, method + " " + this.Data.TargetAddress);
                    }

                    bool toFile = this.Data.Responce == ParseData.EnumResponceType.RESPONSE_FILE || this.Data.Responce == ParseData.EnumResponceType.RESPONSE_BYPATH;
                    byte[] responseBody;
                    string header = this.Data.HttpClientSetting == HttpClientSettings.ForceCustomClient
                        ? this.SendCustom(method, body, contentType, out responseBody)
                        : this.SendIntegrated(method, body, contentType, toFile, out responseBody);

                    this.ResponseCode = int.Parse(header.Substring(header.IndexOf(' ') + 1, 3));
                    this.SetResultCookieBytes(Encoding.ASCII.GetBytes(header));
                    foreach (System.Text.RegularExpressions.Match match in setCookieRegex.Matches(header))
                    {
                        this.cookies.Add(match.Groups[1].Value.Trim());
                    }
                    this.ResultBytes = responseBody;
                    if (this.Data.Responce != ParseData.EnumResponceType.RESPONSE_BODYONLY)
                    {
                        this.ResultHeader = header;
                    }
                    if (toFile)
                    {
                        this.ResultPath = string.IsNullOrEmpty(this.ResultHeader) ? this.GetPathFromUrl() : this.GetPathFromHeader();
                        File.Delete(this.ResultPath);
                        if (this.TmpResultPath != null)
                        {
                            File.Move(this.TmpResultPath, this.ResultPath);
                        }
                        else
                        {
                            File.WriteAllBytes(this.ResultPath, responseBody);
                        }
                    }
                    else if (this.Data.Responce != ParseData.EnumResponceType.RESPONSE_HEADERONLY)
                    {
                        var charset = contentTypeCharsetRegex.Match(header);
                        Encoding encoding;
                        try
                        {
                            encoding = charset.Success ? Encoding.GetEncoding(charset.Groups[1].Value) : Encoding.UTF8;
                        }
                        catch (ArgumentException)
                        {
                            encoding = Encoding.UTF8; // a charset .NET doesn't know
                        }
                        this.ResultString = encoding.GetString(responseBody);
                    }
                    this.OnResponseTraffic(new ResponseNotifyEventArgs(this.Data.TargetAddress, this.ResponseCode, header), this.Data);
                    if (GlobalSaveLog)
                    {
                        HttpLog.Write(objectId, this.ResponseCode + " " + this.Data.TargetAddress + " " + (DateTime.Now - this._start).TotalMilliseconds + " ms");
                    }
                }
                catch (Exception ex)
                {
                    this.IsError = true;
                    this.ResultError = this.GetFullMessage(ex);
                    if (this.TmpResultPath != null)
                    {
                        File.Delete(this.TmpResultPath);
                    }
                    NormalLog.Debug(ex, "Execute " + this.Data?.TargetAddress);
                }
                finally
                {
                    this.done = true;
                }
            }

            /// <summary>
            /// The body of a POST: the form as it is, or multipart (a value "@path" sends that file).
            /// </summary>
            private byte[] BuildBody(ref string contentType)
            {
                if (string.IsNullOrEmpty(this.Data.PostData))
                {
                    return null;
                }
                if (contentType == null || !contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
                {
                    return Encoding.UTF8.GetBytes(this.Data.PostData);
                }
                var fields = this.Data.PostData.Split('&').Select(p => p.Split(new[] { '=' }, 2)).Select(p => (Name: HttpUtility.UrlDecode(p[0]), Value: p.Length > 1 ? HttpUtility.UrlDecode(p[1]) : string.Empty)).ToList();
                if (!this.useLegacyMultipart)
                {
                    var content = new MultipartFormDataContent();
                    foreach (var (name, value) in fields)
                    {
                        if (value.StartsWith("@"))
                        {
                            content.Add(new ByteArrayContent(File.ReadAllBytes(value.Substring(1))), name, Path.GetFileName(value.Substring(1)));
                        }
                        else
                        {
                            content.Add(new StringContent(value), name);
                        }
                    }
                    contentType = content.Headers.ContentType.ToString();
                    return content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                }
                string boundary = "----------" + DateTime.Now.Ticks.ToString("x");
                contentType = "multipart/form-data; boundary=" + boundary;
                using (var stream = new MemoryStream())
                {
                    foreach (var (name, value) in fields)
                    {
                        string part = value.StartsWith("@")
                            ? $"--{boundary}\r\nContent-Disposition: form-data; name=\"{name}\"; filename=\"{Path.GetFileName(value.Substring(1))}\"\r\nContent-Type: application/octet-stream\r\n\r\n"
                            : $"--{boundary}\r\nContent-Disposition: form-data; name=\"{name}\"\r\n\r\n{value}";
                        byte[] partBytes = Encoding.UTF8.GetBytes(part);
                        stream.Write(partBytes, 0, partBytes.Length);
                        if (value.StartsWith("@"))
                        {
                            byte[] file = File.ReadAllBytes(value.Substring(1));
                            stream.Write(file, 0, file.Length);
                        }
                        stream.Write(new byte[] { 13, 10 }, 0, 2);
                    }
                    byte[] end = Encoding.ASCII.GetBytes($"--{boundary}--\r\n");
                    stream.Write(end, 0, end.Length);
                    return stream.ToArray();
                }
            }

            /// <summary>
            /// The custom client (HttpClient from HttpConnectionPoolZennoLib); stops when Data is aborted or times out.
            /// </summary>
            private string SendCustom(string method, byte[] body, string contentType, out byte[] responseBody)
            {
                var connection = HttpConnectionPoolZennoLib.Instance.GetHttp(this.Data);
                try
                {
                    var request = new HttpRequestMessage(new HttpMethod(method), this.Data.TargetAddress);
                    if (body != null)
                    {
                        request.Content = new ByteArrayContent(body);
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                    }
                    foreach (var line in this.Data.Headers.Select(h => h.Split(new[] { ':' }, 2)).Where(h => h.Length == 2))
                    {
                        if (!request.Headers.TryAddWithoutValidation(line[0].Trim(), line[1].Trim()))
                        {
                            request.Content?.Headers.TryAddWithoutValidation(line[0].Trim(), line[1].Trim());
                        }
                    }
                    request.Headers.TryAddWithoutValidation("User-Agent", this.Data.UserAgent);
                    if (!string.IsNullOrEmpty(this.Data.Cookies))
                    {
                        request.Headers.TryAddWithoutValidation("Cookie", this.Data.Cookies);
                    }

                    using (var cancel = new CancellationTokenSource(this.Data.Timeout))
                    using (new Timer(_ => { if (this.Data.IsAborted) try { cancel.Cancel(); } catch (ObjectDisposedException) { } }, null, 50, 50))
                    {
                        try
                        {
                            using (var response = connection.GetHttpClient().SendAsync(request, cancel.Token).GetAwaiter().GetResult())
                            {
                                responseBody = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                                var header = new StringBuilder($"HTTP/{response.Version} {(int)response.StatusCode} {response.ReasonPhrase}");
                                foreach (var h in response.Headers.Concat(response.Content.Headers))
                                {
                                    foreach (var value in h.Value)
                                    {
                                        header.Append("\r\n").Append(h.Key).Append(": ").Append(value);
                                    }
                                }
                                return header.ToString();
                            }
                        }
                        catch (OperationCanceledException) when (cancel.IsCancellationRequested)
                        {
                            string reason = this.Data.IsAborted ? "aborted" : "timeout";
                            this.Data.IsAborted = true;
                            throw new TimeoutException(reason);
                        }
                    }
                }
                finally
                {
                    HttpConnectionPoolZennoLib.Instance.ReturnHttp(connection, this.Data);
                }
            }

            /// <summary>
            /// The integrated client (Chilkat.Http from HttpConnectionPoolChilkat); a file response streams to TmpResultPath.
            /// </summary>
            private string SendIntegrated(string method, byte[] body, string contentType, bool toFile, out byte[] responseBody)
            {
                var connection = HttpConnectionPoolChilkat.Instance.GetHttp(this.Data);
                var http = connection.GetClient();
                try
                {
                    http.ClearHeaders();
                    http.UserAgent = this.Data.UserAgent;
                    http.ReadTimeout = Math.Max(1, this.Data.Timeout / 1000);
                    http.ProxyDomain = this.Data.ProxyAddress;
                    http.ProxyPort = this.Data.ProxyPort;
                    http.ProxyLogin = this.Data.ProxyLogin;
                    http.ProxyPassword = this.Data.ProxyPassword;
                    foreach (var line in this.Data.Headers.Select(h => h.Split(new[] { ':' }, 2)).Where(h => h.Length == 2))
                    {
                        http.SetRequestHeader(line[0].Trim(), line[1].Trim());
                    }
                    if (!string.IsNullOrEmpty(this.Data.Cookies))
                    {
                        http.SetRequestHeader("Cookie", this.Data.Cookies);
                    }
                    if (toFile)
                    {
                        http.StreamResponseBodyPath = this.TmpResultPath = Path.GetTempFileName();
                    }
                    var response = http.HttpBinary(method, this.Data.TargetAddress, body, contentType);
                    if (response == null)
                    {
                        if (http.LastErrorText.IndexOf("timeout", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            this.Data.IsAborted = true;
                            throw new TimeoutException("timeout");
                        }
                        throw new HttpRequestException(http.LastErrorText);
                    }
                    responseBody = response.Body;
                    return response.Header;
                }
                finally
                {
                    HttpConnectionPoolChilkat.Instance.ReturnHttp(connection, this.Data);
                }
            }
        }
    }
}
