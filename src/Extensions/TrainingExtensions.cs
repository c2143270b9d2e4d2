/*
 * Maps a Training to its response DTO, exposing the Uuids of the training, its patient and its
 * template instead of their row ids.
 */
using WelreNo.CyleZo.API.DTO.v1.Response;
using WelreNo.CyleZo.API.Entities.Models;
using Microsoft.EntityFrameworkCore;

namespace WelreNo.CyleZo.API.Extensions;

public static class TrainingExtensions
{
    /// <summary>
    /// ToTrainingResponseDto reads both navigations, so both must be loaded for Patient.Uuid and
    /// TrainingTemplate.Uuid.
    /// </summary>
    public static IQueryable<Training> AddIncludeForTrainingResponseDto(this IQueryable<Training> query) =>
        query.Include(t => t.Patient).Include(t => t.TrainingTemplate);

    public static TrainingResponseDto ToTrainingResponseDto(this Training training) => new()
    {
        Id = training.Uuid,
        PatientId = training.Patient.Uuid,
        TrainingTemplateId = training.TrainingTemplate.Uuid,
        ScheduledDate = training.ScheduledDate,
        Comment = training.Comment,
        Data = training.Data,
        StartedAt = training.StartedAt,
        FinishedAt = training.FinishedAt,
    };
}
