/*
 * Tests the patient endpoints under a facility that CreateFacilityAsync made for the client's
 * owner. The tests cover named and anonymous creation, listing with filters and paging, and the
 * specialist list with a search key. They also cover updates that merge additional data, the mock
 * measurement routes, and error answers. CreateAsync checks the 201 status and Location header for
 * every created patient, so the tests built on it rely on both. ListAsync reduces a paged answer
 * to its items. Patients carry two ids: Id addresses /patient/{id} and training lookups, while
 * UserProfileId addresses removal from a facility.
 */
using System.Net;
using System.Net.Http.Json;
using WelreNo.CyleZo.API.DTO.v1;
using WelreNo.CyleZo.API.DTO.v1.Response;

namespace WelreNo.CyleZo.API.Tests;

public class PatientTests
{
    private static async Task<PatientInfoResponseDto> CreateAsync(HttpClient client, Guid facility, string? name)
    {
        // A null name selects the anonymous route, which takes no body.
        var response = name is null
            ? await client.PostAsync($"/facility/{facility}/patient/anonymous", null)
            : await client.PostAsJsonAsync($"/facility/{facility}/patient", new { name });
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        var patient = (await response.Content.ReadFromJsonAsync<PatientInfoResponseDto>())!;
        // The Location path is built from Id, not from UserProfileId.
        Assert.Equal($"/patient/{patient.Id}", response.Headers.Location!.AbsolutePath);
        return patient;
    }

    private static async Task<List<PatientResponseDto>> ListAsync(HttpClient client, string url) =>
        (await client.GetFromJsonAsync<PagedPayloadDto<PatientResponseDto>>(url))!.Items.ToList();

    [Fact]
    public async Task CreatesListsFiltersAndRemovesFacilityPatients()
    {
        await using var app = new TestApp();
        var client = app.CreateClient();
        var facility = await app.CreateFacilityAsync(client);
        var alice = await CreateAsync(client, facility, "Alice");
        var anonymous = await CreateAsync(client, facility, null);

        var all = await ListAsync(client, $"/facility/{facility}/patients");
        Assert.Contains(all, p => p.Id == alice.Id && p.Name == "Alice");
        Assert.Contains(all, p => p.Id == anonymous.Id);
        // The Name filter keeps only Alice, leaving out the anonymous patient and any other
        // patient.
        Assert.Equal([alice.Id], (await ListAsync(client, $"/facility/{facility}/patients?Name=Ali")).Select(p => p.Id));
        // With Size one less than the full count, page 2 holds exactly the last patient; for
        // example, 3 patients with size 2 leave 1 on page 2.
        Assert.Single(await ListAsync(client, $"/facility/{facility}/patients?Page=2&Size={all.Count - 1}"));

        // Removal is addressed by UserProfileId, not by the patient Id used in Location.
        var remove = $"/facility/{facility}/patient/{alice.UserProfileId}";
        Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync(remove)).StatusCode);
        // A second removal answers 404, so the first really removed the link.
        Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync(remove)).StatusCode);
        // After removal, the patient record can no longer be read by its Id either.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/patient/{alice.Id}")).StatusCode);
    }

    [Fact]
    public async Task ListsSpecialistPatientsBySearchKey()
    {
        await using var app = new TestApp();
        var client = app.CreateClient();
        var facility = await app.CreateFacilityAsync(client);
        var alice = await CreateAsync(client, facility, "Alice");
        var anonymous = await CreateAsync(client, facility, null);

        var url = $"/facility/{facility}/specialist/patients";
        var all = await ListAsync(client, url);
        Assert.Contains(all, p => p.Id == alice.Id);
        Assert.Contains(all, p => p.Id == anonymous.Id);
        // "lic" sits inside "Alice", so the search key matches anywhere in the name, not only at
        // its start.
        Assert.Equal([alice.Id], (await ListAsync(client, url + "?SearchKey=lic")).Select(p => p.Id));
        // Lower-case page and size bind here as Page and Size do above, since ASP.NET query
        // binding ignores case.
        var page = (await client.GetFromJsonAsync<PagedPayloadDto<PatientResponseDto>>(url + "?page=1&size=1"))!;
        // Total counts every patient, while Items holds only the one on the page.
        Assert.Equal((1, all.Count), (page.Items.Count(), page.Total));
    }

    [Fact]
    public async Task ReadsAndUpdatesPatientMergingAdditionalData()
    {
        await using var app = new TestApp();
        var client = app.CreateClient();
        var alice = await CreateAsync(client, await app.CreateFacilityAsync(client), "Alice");

        // The first update sets description and the keys a and b.
        await client.PatchAsJsonAsync($"/patient/{alice.Id}", new { description = "knee", additionalData = new { a = 1, b = "x" } });
        // The second update leaves description out and sends only b in additionalData.
        var response = await client.PatchAsJsonAsync($"/patient/{alice.Id}", new { goalOfPhysiotherapy = "walk", additionalData = new { b = "y" } });
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);

        var patient = (await client.GetFromJsonAsync<FacilityPatientInfoResponseDto>($"/patient/{alice.Id}"))!;
        // Fields missing from a patch keep their old values, so description is still "knee".
        Assert.Equal(("Alice", "walk", "knee"), (patient.Name, patient.GoalOfPhysiotherapy, patient.Description));
        // Key a survives the second patch, so additionalData is merged by key rather than
        // replaced.
        Assert.Equal("1", patient.AdditionalData!["a"]!.ToString());
        Assert.Equal("y", patient.AdditionalData["b"]!.ToString());
        // An unknown patient id answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/patient/{Guid.NewGuid()}")).StatusCode);
    }

    [Fact]
    public async Task MockDataAnswersCreatedThenOk()
    {
        await using var app = new TestApp();
        var client = app.CreateClient();
        // The facility is created only to give the client a session.
        await app.CreateFacilityAsync(client);
        // No patient has this random id, yet the mock routes accept it.
        var id = Guid.NewGuid();
        // The first round of PUTs answers 201 and the repeat answers 200, for both routes.
        foreach (var expected in new[] { HttpStatusCode.Created, HttpStatusCode.OK })
        {
            Assert.Equal(expected, (await client.PutAsJsonAsync($"/patient/{id}/physical-measurements", new { height = 180, weight = 75.5 })).StatusCode);
            var areas = await client.PutAsJsonAsync($"/patient/{id}/treatment-areas", new[] { "knee", "hip" });
            Assert.Equal(expected, areas.StatusCode);
            // The treatment areas come back in the order they were sent.
            Assert.Equal(["knee", "hip"], await areas.Content.ReadFromJsonAsync<string[]>());
        }
    }

    [Fact]
    public async Task AnswersValidationNotFoundAndForeignFacilityErrors()
    {
        await using var app = new TestApp();
        var client = app.CreateClient();
        var facility = await app.CreateFacilityAsync(client);

        Assert.Equal(HttpStatusCode.UnprocessableEntity, (await client.PostAsJsonAsync($"/facility/{facility}/patient", new { name = "" })).StatusCode);
        var unknown = Guid.NewGuid();
        // An unknown facility gives 404 on each patient route below.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync($"/facility/{unknown}/patient", new { name = "Bob" })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsync($"/facility/{unknown}/patient/anonymous", null)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/facility/{unknown}/patients")).StatusCode);

        var other = app.CreateClient();
        await app.CreateFacilityAsync(other, "Other");
        // Another owner gets 401 on each of these routes, even for the DELETE whose patient id
        // does not exist.
        Assert.Equal(HttpStatusCode.Unauthorized, (await other.GetAsync($"/facility/{facility}/patients")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await other.PostAsJsonAsync($"/facility/{facility}/patient", new { name = "Bob" })).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await other.GetAsync($"/facility/{facility}/specialist/patients")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await other.DeleteAsync($"/facility/{facility}/patient/{Guid.NewGuid()}")).StatusCode);
    }
}
