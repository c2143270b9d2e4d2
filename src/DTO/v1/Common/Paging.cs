namespace WelreNo.CyleZo.API.DTO.v1.Common;

/// <summary>Which page of a list to answer, counted from 1.</summary>
public class PageableDto
{
    public int Page { get; set; } = 1;
    public int Size { get; set; } = 20;
}
