/*
 * The theory starts an HttpListener on a free loopback port and points
 * ConnectionStrings:ApiPassthrough at it. It then sends a request through the app and plays the
 * old API. It checks the method, raw URL, header and body that arrive, then answers with its own
 * status, header and body. The request is started before the listener waits for it and awaited
 * only after the answer is written. The app's response can complete only once the listener has
 * replied.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;

namespace WelreNo.CyleZo.API.Tests;

/// <summary>A route no controller serves goes to the old API (an HttpListener here) and its answer comes back.</summary>
public class PassthroughTests
{
    [Theory]
    [InlineData("GET", "/old/list.json?page=2&q=a%20b", null)]
    [InlineData("POST", "/api/v0/items", "{\"name\":\"x\"}")]
    public async Task ReachesOldApiAndAnswersAsItDoes(string method, string target, string? body)
    {
        // Binding to port 0 lets the OS pick a free port, and stopping at once leaves it for
        // HttpListener to take.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        var port = ((IPEndPoint) free.LocalEndpoint).Port;
        free.Stop();
        using var oldApi = new HttpListener();
        oldApi.Prefixes.Add($"http://127.0.0.1:{port}/");
        oldApi.Start();

        await using var app = new TestApp();
        // This configuration is layered on the one TestApp sets, so only the passthrough address
        // changes.
        var client = app.WithWebHostBuilder(b => b.ConfigureAppConfiguration(c => c.AddInMemoryCollection(
            new Dictionary<string, string?> {["ConnectionStrings:ApiPassthrough"] = $"http://127.0.0.1:{port}/"}))).CreateClient();
        var request = new HttpRequestMessage(new HttpMethod(method), target);
        request.Headers.Add("X-Client", "in");
        if (body != null) request.Content = new StringContent(body, Encoding.UTF8, "application/json");
        // Not awaited here, because the listener below must first receive the request and answer
        // it.
        var sending = client.SendAsync(request);

        // The timeout makes the test fail rather than hang if the request never reaches the
        // listener.
        var context = await oldApi.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(30));
        Assert.Equal(method, context.Request.HttpMethod);
        // RawUrl includes the query, so the path and the %20 escape must arrive unchanged.
        Assert.Equal(target, context.Request.RawUrl);
        Assert.Equal("in", context.Request.Headers["X-Client"]);
        Assert.Equal(body ?? "", await new StreamReader(context.Request.InputStream).ReadToEndAsync());
        if (body != null) Assert.Equal("application/json; charset=utf-8", context.Request.ContentType);
        // An unusual status shows that the client's status is copied from the old API.
        context.Response.StatusCode = 418;
        context.Response.Headers["X-Old"] = "out";
        await context.Response.OutputStream.WriteAsync("from the old API"u8.ToArray());
        // Closing the response lets the app's forwarded call finish, so the pending send can
        // complete.
        context.Response.Close();

        var response = await sending;
        Assert.Equal((HttpStatusCode) 418, response.StatusCode);
        Assert.Equal("out", Assert.Single(response.Headers.GetValues("X-Old")));
        Assert.Equal("from the old API", await response.Content.ReadAsStringAsync());
    }
}
