using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Microsoft.Extensions.DependencyInjection;
using WelreNo.CyleZo.API.Abstractions;
using WelreNo.CyleZo.API.DTO.v1;
using WelreNo.CyleZo.API.DTO.v1.Response;
using WelreNo.CyleZo.API.Entities.Models;

namespace WelreNo.CyleZo.API.Tests;

/// <summary>One app whose owner (a specialist with one mock patient) holds the client's session.</summary>
public sealed class TrainingFixture : IAsyncLifetime
{
    public TestApp App { get; } = new();
    public HttpClient Client { get; private set; } = null!;
    public PatientResponseDto Patient { get; private set; } = null!;
    public Guid TemplateId { get; private set; }

    public async Task InitializeAsync()
    {
        Client = App.CreateClient();
        var facilityId = await App.CreateFacilityAsync(Client);
        var patients = await Client.GetFromJsonAsync<PagedPayloadDto<PatientResponseDto>>($"/facility/{facilityId}/specialist/patients");
        Patient = patients!.Items.Single();
        using var scope = App.Services.CreateScope();
        { var r = scope.ServiceProvider.GetRequiredService<IUuidRepository<TrainingTemplate>>(); if ((await r.ToListAsync(default)).Count == 0) { r.Add(new TrainingTemplate { Name = "t" }); await scope.ServiceProvider.GetRequiredService<IUnitOfWork>().SaveChangesAsync(); } } // TEMP
        TemplateId = (await scope.ServiceProvider.GetRequiredService<IUuidRepository<TrainingTemplate>>().ToListAsync(default))[0].Uuid;
    }

    public async Task DisposeAsync() => await App.DisposeAsync();
}

public class TrainingTests(TrainingFixture f) : IClassFixture<TrainingFixture>
{
    private HttpClient Client => f.Client;

    private async Task<HttpResponseMessage> Create(Guid? patientId = null, Guid? templateId = null, string comment = "c") =>
        await Client.PostAsJsonAsync("/training", new
        {
            patentId = patientId ?? f.Patient.Id, trainingTemplateId = templateId ?? f.TemplateId,
            scheduletDate = DateTime.UtcNow, comment,
        });

    private async Task<Guid> NewTraining(bool start = false)
    {
        var id = (await (await Create()).Content.ReadFromJsonAsync<TrainingResponseDto>())!.Id;
        if (start) Assert.Equal(HttpStatusCode.NoContent, await Patch($"/training/{id}/start"));
        return id;
    }

    private async Task<HttpStatusCode> Patch(string url, object? body = null) =>
        (await Client.PatchAsync(url, body is null ? null : JsonContent.Create(body))).StatusCode;

    private async Task<HttpStatusCode> Post(string url, object? body = null) =>
        (await Client.PostAsync(url, body is null ? null : JsonContent.Create(body))).StatusCode;

    private async Task<HttpStatusCode> Upload(Guid id, string entry, string text)
    {
        var content = new StringContent(text);
        content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        return (await Client.PutAsync($"/training/{id}/entry/{entry}", content)).StatusCode;
    }

    [Fact]
    public async Task CreateAndGet()
    {
        var response = await Create(comment: "first");
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        var created = await response.Content.ReadFromJsonAsync<TrainingResponseDto>();
        Assert.Equal((f.Patient.Id, f.TemplateId, "first"), (created!.PatientId, created.TrainingTemplateId, created.Comment));

        var got = await Client.GetFromJsonAsync<TrainingResponseDto>(response.Headers.Location);
        Assert.Equal((created.Id, (DateTime?)null), (got!.Id, got.StartedAt));
        Assert.Equal(HttpStatusCode.NotFound, (await Client.GetAsync($"/training/{Guid.NewGuid()}")).StatusCode);

        Assert.Equal(HttpStatusCode.NotFound, (await Create(patientId: Guid.NewGuid())).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Create(templateId: Guid.NewGuid())).StatusCode);
        Assert.Equal(HttpStatusCode.UnprocessableEntity, (await Create(patientId: Guid.Empty)).StatusCode);
    }

    [Fact]
    public async Task RecentListsThePatientsTrainingsNewestFirst()
    {
        var older = await NewTraining();
        var newer = await NewTraining();
        var page = await Client.GetFromJsonAsync<PagedPayloadDto<TrainingResponseDto>>($"/training/recent/{f.Patient.UserProfileId}?page=1&size=2");
        Assert.Equal(new[] { newer, older }, page!.Items.Select(t => t.Id));
        Assert.True(page.Total >= 2);
        Assert.Equal(HttpStatusCode.NotFound, (await Client.GetAsync($"/training/recent/{Guid.NewGuid()}")).StatusCode);
    }

    [Fact]
    public async Task StartUpdateFinish()
    {
        var id = await NewTraining();
        Assert.Equal(HttpStatusCode.Forbidden, await Patch($"/training/{id}", new { comment = "early" }));
        Assert.Equal(HttpStatusCode.NotFound, await Patch($"/training/{Guid.NewGuid()}/start"));

        Assert.Equal(HttpStatusCode.NoContent, await Patch($"/training/{id}/start"));
        var response = await Client.PatchAsync($"/training/{id}", JsonContent.Create(new { comment = "late", data = "{\"reps\":3}" }));
        var updated = await response.Content.ReadFromJsonAsync<TrainingResponseDto>();
        Assert.Equal(("late", "{\"reps\":3}", f.TemplateId), (updated!.Comment, updated.Data, updated.TrainingTemplateId));
        Assert.NotNull(updated.StartedAt);
        Assert.Equal(HttpStatusCode.NotFound, await Patch($"/training/{id}", new { trainingTemplateId = Guid.NewGuid() }));

        Assert.Equal(HttpStatusCode.NoContent, await Patch($"/training/{id}/finish"));
        Assert.NotNull((await Client.GetFromJsonAsync<TrainingResponseDto>($"/training/{id}"))!.FinishedAt);
        Assert.Equal(HttpStatusCode.Forbidden, await Patch($"/training/{id}", new { comment = "after" }));
        Assert.Equal(HttpStatusCode.BadRequest, await Patch($"/training/{id}/finish"));
        Assert.Equal(HttpStatusCode.NotFound, await Patch($"/training/{Guid.NewGuid()}/finish"));
    }

    [Fact]
    public async Task PrepareEntries()
    {
        var id = await NewTraining(true);
        var one = await Client.PostAsync($"/training/{id}/entry/a", null);
        Assert.True(one.StatusCode == HttpStatusCode.Created, await one.Content.ReadAsStringAsync());
        Assert.Equal("a", (await one.Content.ReadFromJsonAsync<TrainingDataEntryResponseDto>())!.Id);

        var many = await Client.PostAsJsonAsync($"/training/{id}/entries", new { ids = new[] { "b", "c" } });
        Assert.Equal(new[] { "b", "c" }, (await many.Content.ReadFromJsonAsync<TrainingDataEntryResponseDto[]>())!.Select(e => e.Id));
        Assert.Equal(HttpStatusCode.BadRequest, await Post($"/training/{id}/entries", new { ids = Array.Empty<string>() }));
        Assert.Equal(HttpStatusCode.BadRequest, await Post($"/training/{id}/entries", new { ids = Enumerable.Range(0, 21).Select(i => $"e{i}") }));
    }

    [Fact]
    public async Task UploadsAppendAndReadBackOnceFinished()
    {
        var id = await NewTraining(true);
        await Post($"/training/{id}/entries", new { ids = new[] { "a", "b" } });
        Assert.Equal(HttpStatusCode.NoContent, await Upload(id, "a", "hello "));
        Assert.Equal(HttpStatusCode.NoContent, await Upload(id, "a", "world"));
        Assert.Equal(HttpStatusCode.NoContent, await Upload(id, "b", "x"));
        Assert.Equal(HttpStatusCode.NotFound, await Upload(id, "never", "x"));
        Assert.Equal(HttpStatusCode.NotFound, (await Client.GetAsync($"/training/{id}/entry/a")).StatusCode);

        await Patch($"/training/{id}/finish");
        Assert.Equal("hello world", await Client.GetStringAsync($"/training/{id}/entry/a"));
        Assert.Equal("x", await Client.GetStringAsync($"/training/{id}/entry/b"));
        Assert.Equal(HttpStatusCode.NotFound, (await Client.GetAsync($"/training/{id}/entry/never")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, await Upload(id, "a", "late"));
    }

    [Fact]
    public async Task EntryIdsStayInTheTrainingsFolder()
    {
        var id = await NewTraining(true);
        var other = await NewTraining(true);
        await Post($"/training/{other}/entry/x");
        Assert.Equal(HttpStatusCode.BadRequest, await Post($"/training/{id}/entries", new { ids = new[] { "ok", $"../{other}/x" } }));
        Assert.Equal(HttpStatusCode.NotFound, await Upload(id, $"..%2F{other}%2Fx", "bad"));
        Assert.Equal(HttpStatusCode.NotFound, await Upload(id, "ok", "rolled back"));

        await Patch($"/training/{other}/finish");
        Assert.Equal("", await Client.GetStringAsync($"/training/{other}/entry/x"));
    }
}
