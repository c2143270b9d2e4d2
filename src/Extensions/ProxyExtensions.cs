namespace WelreNo.CyleZo.API.Extensions;

public static class ProxyExtensions
{
    /// <summary>
    /// Sends the request's method, path, query, headers (but Host) and body to the client's base
    /// address and writes the answer's status, headers and body back to the response as they are.
    /// </summary>
    public static async Task SendProxyRequestAsync(this HttpClient client, HttpContext context, CancellationToken cancellationToken)
    {
        var request = context.Request;
        var uri = client.BaseAddress!.AbsoluteUri.TrimEnd('/') + request.Path + request.QueryString;
        using var message = new HttpRequestMessage(new HttpMethod(request.Method), uri);
        if (request.ContentLength > 0 || request.Headers.TransferEncoding.Count > 0)
        {
            message.Content = new StreamContent(request.Body);
        }

        foreach (var (name, value) in request.Headers)
        {
            if (name.Equals("Host", StringComparison.OrdinalIgnoreCase)) continue;
            if (!message.Headers.TryAddWithoutValidation(name, value.ToArray()))
            {
                message.Content?.Headers.TryAddWithoutValidation(name, value.ToArray());
            }
        }

        using var answer = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        var response = context.Response;
        response.StatusCode = (int) answer.StatusCode;
        foreach (var (name, value) in answer.Headers.NonValidated.Concat(answer.Content.Headers.NonValidated))
        {
            if (name.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase)) continue;
            response.Headers[name] = value.ToArray();
        }

        await answer.Content.CopyToAsync(response.Body, cancellationToken);
    }
}
