/*
 * Answers a classification package by its Guid and its name.
 */
namespace WelreNo.CyleZo.API.DTO.v1.Response;

public class ClassificationPackageResponseDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
}
