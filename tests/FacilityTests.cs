/*
 * Runs the facility endpoints end to end, each test on its own TestApp and database. The first
 * test follows one owner through a single scenario: set a password, log in on a fresh client,
 * list, rename, read statistics, create a second facility, then delete the first. The other two
 * tests check refusals. These cover create attempts with no user, a wrong code or empty fields,
 * another owner's facility, and out-of-range input. Clients from app.CreateClient keep separate
 * cookies, so a session opened on one client is not seen by another.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace WelreNo.CyleZo.API.Tests;

public class FacilityTests
{
    [Fact]
    public async Task OwnerCreatesSetsPasswordListsRenamesCountsAndDeletes()
    {
        await using var app = new TestApp();
        var client = app.CreateClient();
        var id = await app.CreateFacilityAsync(client);

        // The password is set through the session that CreateFacilityAsync left on this client.
        Assert.Equal(HttpStatusCode.NoContent, (await client.PatchAsJsonAsync("/facility/set-password", new { password = "pw" })).StatusCode);
        // The test expects a second set-password on the same client to be refused with 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.PatchAsJsonAsync("/facility/set-password", new { password = "again" })).StatusCode);
        // A fresh client has no session, so a successful login with "pw" shows the password was
        // stored on the owner account.
        var owner = app.CreateClient();
        Assert.Equal(HttpStatusCode.NoContent, (await owner.PostAsJsonAsync("/user/login", new { username = "owner", password = "pw" })).StatusCode);

        // With only one facility, the first item on page 1 must be the one just created.
        var list = await owner.GetFromJsonAsync<JsonElement>("/facility?page=1&size=5");
        Assert.Equal(id, list.GetProperty("items")[0].GetProperty("id").GetGuid());
        var renamed = await (await owner.PatchAsJsonAsync($"/facility/{id}", new { name = "Renamed" })).Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal("Renamed", renamed.GetProperty("name").GetString());
        Assert.Equal("Renamed", (await owner.GetFromJsonAsync<JsonElement>($"/facility/{id}")).GetProperty("name").GetString());
        // A client with no session still reads the name, so the test expects this route to answer
        // without a login.
        Assert.Equal("Renamed", (await app.CreateClient().GetFromJsonAsync<JsonElement>($"/facility/{id}/name")).GetProperty("name").GetString());
        // The owner's mock patient is counted.
        Assert.Equal(1, (await owner.GetFromJsonAsync<JsonElement>($"/facility/{id}/statistics")).GetProperty("patientCount").GetInt32());
        // With no account added, neither the mock patient nor a made patient owns the next facility.
        await owner.PostAsJsonAsync($"/facility/{id}/patient", new { name = "Pat" });
        // The same welcome card code that created the first facility is accepted again.
        var second = await owner.PostAsJsonAsync("/facility", new { name = "B", welcomeCardCode = TestApp.SerialNumber });
        Assert.Equal(HttpStatusCode.Created, second.StatusCode);
        // After the second create, the session still belongs to "owner" and not to any patient.
        Assert.Equal("owner", (await owner.GetFromJsonAsync<JsonElement>("/user")).GetProperty("username").GetString());
        // The total counts both facilities, not just the items on the page.
        Assert.Equal(2, (await owner.GetFromJsonAsync<JsonElement>("/facility?page=1&size=5")).GetProperty("total").GetInt32());

        Assert.Equal(HttpStatusCode.NoContent, (await owner.DeleteAsync($"/facility/{id}")).StatusCode);
        // A repeated delete answers 404, since the facility is gone.
        Assert.Equal(HttpStatusCode.NotFound, (await owner.DeleteAsync($"/facility/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await owner.GetAsync($"/facility/{id}/statistics")).StatusCode);
    }

    [Fact]
    public async Task CreateRefusesWrongCodeEmptyFieldsAndNoUser()
    {
        await using var app = new TestApp();
        var client = app.CreateClient();
        // With no user row yet, even the right code is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/facility", new { name = "A", welcomeCardCode = TestApp.SerialNumber })).StatusCode);
        await app.AddUserAsync("owner");
        var wrong = await client.PostAsJsonAsync("/facility", new { name = "A", welcomeCardCode = "nope" });
        Assert.Equal(HttpStatusCode.BadRequest, wrong.StatusCode);
        // The error body carries the status as a JSON field, not only in the status line.
        Assert.Contains("\"status\":400", await wrong.Content.ReadAsStringAsync());
        // Empty name and code give 422, which is a different answer from the 400 for a wrong code.
        Assert.Equal(HttpStatusCode.UnprocessableEntity, (await client.PostAsJsonAsync("/facility", new { name = "", welcomeCardCode = "" })).StatusCode);
        // No create succeeded, so this client never got a session and listing is refused.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/facility?page=1&size=5")).StatusCode);
    }

    [Fact]
    public async Task ForeignFacilityAndBadInputAreRefused()
    {
        await using var app = new TestApp();
        var mine = app.CreateClient();
        var other = app.CreateClient();
        await app.CreateFacilityAsync(mine);
        var foreign = await app.CreateFacilityAsync(other, "Other");

        // Another owner's facility answers 401 rather than 404 for both reads.
        foreach (var url in new[] { $"/facility/{foreign}", $"/facility/{foreign}/statistics" })
        {
            Assert.Equal(HttpStatusCode.Unauthorized, (await mine.GetAsync(url)).StatusCode);
        }

        Assert.Equal(HttpStatusCode.Unauthorized, (await mine.PatchAsJsonAsync($"/facility/{foreign}", new { name = "X" })).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await mine.DeleteAsync($"/facility/{foreign}")).StatusCode);
        // The owner's own facility still validates input, so an empty name gives 422.
        Assert.Equal(HttpStatusCode.UnprocessableEntity, (await other.PatchAsJsonAsync($"/facility/{foreign}", new { name = "" })).StatusCode);
        // Pages are counted from 1, and page 0 is refused with 422.
        Assert.Equal(HttpStatusCode.UnprocessableEntity, (await other.GetAsync("/facility?page=0&size=5")).StatusCode);
        Assert.Equal(HttpStatusCode.UnprocessableEntity, (await other.PatchAsJsonAsync("/facility/set-password", new { password = "" })).StatusCode);
    }
}
