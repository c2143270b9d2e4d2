/*
 * Shapes a training as answered to clients, with a nullable schedule, comment, data, and start and
 * finish times. Also shapes a training data entry by its string id.
 */
namespace WelreNo.CyleZo.API.DTO.v1.Response;

public class TrainingResponseDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public Guid TrainingTemplateId { get; set; }
    public DateTime? ScheduledDate { get; set; }
    public string? Comment { get; set; }
    public string? Data { get; set; }
    public DateTime? StartedAt { get; set; }
    public DateTime? FinishedAt { get; set; }
}

public class TrainingDataEntryResponseDto
{
    public string Id { get; set; } = string.Empty;
}
