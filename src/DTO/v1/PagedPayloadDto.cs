namespace WelreNo.CyleZo.API.DTO.v1;

/// <summary>One page of a list, with the count of all its items.</summary>
public class PagedPayloadDto<T>
{
    public IEnumerable<T> Items { get; set; } = Array.Empty<T>();
    public int Page { get; set; } = 1;
    public int Size { get; set; }
    public int Total { get; set; }
}
