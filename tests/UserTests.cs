/*
 * Checks login and logout on a fresh TestApp per case. A successful login answers 204 and sets a
 * session cookie. After logout, the same cookie is sent by hand from a client that does not manage
 * cookies, and it is refused. That shows the session ends on the server and not only in the
 * client. The theory covers a wrong password, an unknown user, a user with no password hash, and
 * empty fields, which give 422 instead of 401.
 */
using System.Net;
using System.Net.Http.Json;

namespace WelreNo.CyleZo.API.Tests;

public class UserTests
{
    [Fact]
    public async Task LoginOpensSessionAndLogoutEndsIt()
    {
        await using var app = new TestApp();
        await app.AddUserAsync("alice", "s3cret");
        var client = app.CreateClient();
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/user")).StatusCode);

        var login = await client.PostAsJsonAsync("/user/login", new { username = "alice", password = "s3cret" });
        Assert.Equal(HttpStatusCode.NoContent, login.StatusCode);
        // Keeps only the name=value part of the first Set-Cookie header.
        var cookie = login.Headers.GetValues("Set-Cookie").First().Split(';')[0];
        var profile = await client.GetFromJsonAsync<Dictionary<string, object>>("/user");
        Assert.Equal("alice", profile!["username"].ToString());

        Assert.Equal(HttpStatusCode.NoContent, (await client.PostAsync("/user/logout", null)).StatusCode);
        var reused = new HttpRequestMessage(HttpMethod.Get, "/user");
        reused.Headers.Add("Cookie", cookie);
        // HandleCookies off means exactly the saved cookie is sent, with no cookie jar involved.
        Assert.Equal(HttpStatusCode.Unauthorized, (await app.CreateClient(new() { HandleCookies = false }).SendAsync(reused)).StatusCode);
    }

    [Theory]
    [InlineData("alice", "wrong", HttpStatusCode.Unauthorized)]
    [InlineData("nobody", "s3cret", HttpStatusCode.Unauthorized)]
    [InlineData("nopassword", "s3cret", HttpStatusCode.Unauthorized)]
    [InlineData("", "s3cret", HttpStatusCode.UnprocessableEntity)]
    [InlineData("alice", "", HttpStatusCode.UnprocessableEntity)]
    public async Task LoginRefusesBadPairs(string username, string password, HttpStatusCode expected)
    {
        await using var app = new TestApp();
        await app.AddUserAsync("alice", "s3cret");
        // This user has a null password hash, so any password is refused.
        await app.AddUserAsync("nopassword");
        var response = await app.CreateClient().PostAsJsonAsync("/user/login", new { username, password });
        Assert.Equal(expected, response.StatusCode);
    }
}
