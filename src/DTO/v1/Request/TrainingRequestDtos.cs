/*
 * Shapes the JSON bodies for creating a training, patching a training, and listing training data
 * entry ids.
 */
using System.Text.Json.Serialization;

namespace WelreNo.CyleZo.API.DTO.v1.Request;

public class CreateTrainingRequestDto
{
    /// <summary>
    /// The JSON keys are patentId and scheduletDate rather than the property names, so clients must
    /// send exactly those keys.
    /// </summary>
    [JsonPropertyName("patentId")]
    public Guid PatientId { get; set; }
    public Guid TrainingTemplateId { get; set; }
    [JsonPropertyName("scheduletDate")]
    public DateTime? ScheduledDate { get; set; }
    public string? Comment { get; set; }
}

/// <summary>Fields left out stay as they are.</summary>
public class UpdateTrainingRequestDto
{
    public Guid? TrainingTemplateId { get; set; }
    public string? Comment { get; set; }
    public string? Data { get; set; }
}

public class TrainingDataEntryRequestDto
{
    public string[] Ids { get; set; } = Array.Empty<string>();
}
