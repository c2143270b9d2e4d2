/*
 * Tests the training endpoints against one TrainingFixture app shared by every test in the class,
 * so all trainings go to the same patient and database. The fixture creates the owner's facility
 * and takes its only specialist patient. The helpers create trainings, optionally start them, and
 * send PATCH, POST and PUT calls that return just the status. The tests cover creation and lookup,
 * and the newest-first recent list. They also check that updates are allowed only between start
 * and finish, and that entry preparation has limits. Uploads append and are readable once the
 * training is finished, and entry ids cannot reach another training's folder.
 */
using System.Net;
using System.Net.Http.Json;
using WelreNo.CyleZo.API.DTO.v1;
using WelreNo.CyleZo.API.DTO.v1.Response;
using static System.Net.HttpStatusCode;

namespace WelreNo.CyleZo.API.Tests;

/// <summary>One app whose owner (a specialist with one mock patient) holds the client's session.</summary>
public sealed class TrainingFixture : IAsyncLifetime
{
    public TestApp App { get; } = new();
    public HttpClient Client { get; private set; } = null!;
    public PatientResponseDto Patient { get; private set; } = null!;
    public Guid TemplateId { get; } = new("5d1c7e3a-8f0b-4b8e-9a51-0c2f6d7e1a01"); // Initial migration: "Gait training"

    public async Task InitializeAsync()
    {
        Client = App.CreateClient();
        var facilityId = await App.CreateFacilityAsync(Client);
        // Single fails if the list holds anything but the one mock patient, so this must run on a
        // fresh app.
        Patient = (await Client.GetFromJsonAsync<PagedPayloadDto<PatientResponseDto>>($"/facility/{facilityId}/specialist/patients"))!.Items.Single();
    }

    public async Task DisposeAsync() => await App.DisposeAsync();
}

public class TrainingTests(TrainingFixture f) : IClassFixture<TrainingFixture>
{
    private HttpClient Client => f.Client;

    private Task<HttpResponseMessage> Create(Guid? patientId = null, Guid? templateId = null, string comment = "c") =>
        Client.PostAsJsonAsync("/training", new
        {
            patentId = patientId ?? f.Patient.Id, trainingTemplateId = templateId ?? f.TemplateId,
            scheduletDate = DateTime.UtcNow, comment,
        });

    /// <summary>A new training's path, started unless told.</summary>
    private async Task<string> NewTraining(bool start = true)
    {
        // The training's path serves as its handle in the other helpers and tests.
        var t = $"/training/{(await (await Create()).Content.ReadFromJsonAsync<TrainingResponseDto>())!.Id}";
        if (start) Assert.Equal(NoContent, await Patch($"{t}/start"));
        return t;
    }

    private async Task<HttpStatusCode> Patch(string url, object? body = null) =>
        (await Client.PatchAsync(url, body is null ? null : JsonContent.Create(body))).StatusCode;

    private async Task<HttpStatusCode> Post(string url, object? body = null) =>
        (await Client.PostAsync(url, body is null ? null : JsonContent.Create(body))).StatusCode;

    /// <summary>
    /// Entry data is sent as raw octet-stream text.
    /// </summary>
    private async Task<HttpStatusCode> Upload(string t, string entry, string text) =>
        (await Client.PutAsync($"{t}/entry/{entry}", new StringContent(text, null, "application/octet-stream"))).StatusCode;

    [Fact]
    public async Task CreateAndGet()
    {
        var response = await Create(comment: "first");
        Assert.Equal(Created, response.StatusCode);
        var created = await response.Content.ReadFromJsonAsync<TrainingResponseDto>();
        Assert.Equal((f.Patient.Id, f.TemplateId, "first"), (created!.PatientId, created.TrainingTemplateId, created.Comment));
        var got = await Client.GetFromJsonAsync<TrainingResponseDto>(response.Headers.Location);
        // A training that was never started reports a null StartedAt.
        Assert.Equal((created.Id, (DateTime?)null), (got!.Id, got.StartedAt));

        Assert.Equal(NotFound, (await Client.GetAsync($"/training/{Guid.NewGuid()}")).StatusCode);
        Assert.Equal(NotFound, (await Create(patientId: Guid.NewGuid())).StatusCode);
        Assert.Equal(NotFound, (await Create(templateId: Guid.NewGuid())).StatusCode);
        // An empty patient id fails validation with 422, unlike the 404 for an unknown id.
        Assert.Equal(UnprocessableEntity, (await Create(patientId: Guid.Empty)).StatusCode);
    }

    [Fact]
    public async Task RecentListsPatientsTrainingsNewestFirst()
    {
        var older = await NewTraining(false);
        var newer = await NewTraining(false);
        // The recent list is keyed by UserProfileId. Other tests add trainings to the same
        // patient, so only the two newest, made just above, are expected on a page of size 2.
        var page = await Client.GetFromJsonAsync<PagedPayloadDto<TrainingResponseDto>>($"/training/recent/{f.Patient.UserProfileId}?page=1&size=2");
        Assert.Equal([newer, older], page!.Items.Select(x => $"/training/{x.Id}"));
        Assert.Equal(NotFound, (await Client.GetAsync($"/training/recent/{Guid.NewGuid()}")).StatusCode);
    }

    [Fact]
    public async Task UpdateOnlyBetweenStartAndFinish()
    {
        var t = await NewTraining(false);
        // Updating before start is forbidden.
        Assert.Equal(Forbidden, await Patch(t, new { comment = "early" }));
        Assert.Equal(NotFound, await Patch($"/training/{Guid.NewGuid()}/start"));
        Assert.Equal(NoContent, await Patch($"{t}/start"));

        var updated = await (await Client.PatchAsync(t, JsonContent.Create(new { comment = "late", data = "{}" })))
            .Content.ReadFromJsonAsync<TrainingResponseDto>();
        Assert.Equal(("late", "{}", f.TemplateId), (updated!.Comment, updated.Data, updated.TrainingTemplateId));
        // Switching to an unknown template answers 404.
        Assert.Equal(NotFound, await Patch(t, new { trainingTemplateId = Guid.NewGuid() }));

        Assert.Equal(NoContent, await Patch($"{t}/finish"));
        Assert.NotNull((await Client.GetFromJsonAsync<TrainingResponseDto>(t))!.FinishedAt);
        Assert.Equal(Forbidden, await Patch(t, new { comment = "after" }));
        // Finishing twice answers 400.
        Assert.Equal(BadRequest, await Patch($"{t}/finish"));
        Assert.Equal(NotFound, await Patch($"/training/{Guid.NewGuid()}/finish"));
    }

    [Fact]
    public async Task PrepareEntries()
    {
        var t = await NewTraining();
        var one = await Client.PostAsync($"{t}/entry/a", null);
        Assert.Equal(Created, one.StatusCode);
        // The entry's Id is the name given in the path.
        Assert.Equal("a", (await one.Content.ReadFromJsonAsync<TrainingDataEntryResponseDto>())!.Id);
        var many = await Client.PostAsJsonAsync($"{t}/entries", new { ids = new[] { "b", "c" } });
        Assert.Equal(["b", "c"], (await many.Content.ReadFromJsonAsync<TrainingDataEntryResponseDto[]>())!.Select(e => e.Id));
        // An empty id list is refused, and so is a list of 21 ids.
        Assert.Equal(BadRequest, await Post($"{t}/entries", new { ids = Array.Empty<string>() }));
        Assert.Equal(BadRequest, await Post($"{t}/entries", new { ids = Enumerable.Range(0, 21).Select(i => $"e{i}") }));
    }

    [Fact]
    public async Task UploadsAppendReadableOnceFinished()
    {
        var t = await NewTraining();
        await Post($"{t}/entries", new { ids = new[] { "a", "b" } });
        Assert.Equal(NoContent, await Upload(t, "a", "hello "));
        // A second upload to the same entry appends to the first, which gives "hello world" below.
        Assert.Equal(NoContent, await Upload(t, "a", "world"));
        Assert.Equal(NoContent, await Upload(t, "b", "x"));
        Assert.Equal(NotFound, await Upload(t, "never", "x"));
        // Entries cannot be read until the training is finished.
        Assert.Equal(NotFound, (await Client.GetAsync($"{t}/entry/a")).StatusCode);

        await Patch($"{t}/finish");
        Assert.Equal("hello world", await Client.GetStringAsync($"{t}/entry/a"));
        Assert.Equal("x", await Client.GetStringAsync($"{t}/entry/b"));
        Assert.Equal(NotFound, (await Client.GetAsync($"{t}/entry/never")).StatusCode);
        // Uploads after finish are refused with 400.
        Assert.Equal(BadRequest, await Upload(t, "a", "late"));
    }

    [Fact]
    public async Task EntryIdsStayInTheTrainingsFolder()
    {
        // other[9..] is "/" plus the other training's id, and other[10..] is the id alone.
        var (t, other) = (await NewTraining(), await NewTraining());
        await Post($"{other}/entry/x");
        // The id "../{other id}/x" points into the other training's folder, and the whole batch is
        // refused.
        Assert.Equal(BadRequest, await Post($"{t}/entries", new { ids = new[] { "ok", $"..{other[9..]}/x" } }));
        // Escaped slashes in the entry path do not reach the other training either, and the upload
        // answers 404.
        Assert.Equal(NotFound, await Upload(t, $"..%2F{other[10..]}%2Fx", "bad"));
        // "ok" from the refused batch was never kept, so uploading to it answers 404.
        Assert.Equal(NotFound, await Upload(t, "ok", "rolled back"));
        await Patch($"{other}/finish");
        // The other training's entry is still empty, so neither attempt wrote into it.
        Assert.Equal("", await Client.GetStringAsync($"{other}/entry/x"));
    }
}
