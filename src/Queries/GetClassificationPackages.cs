/*
 * Lists every classification package as a response DTO, mapping each entity's Uuid to Id and
 * NameId to Name, and returns the sequence as a successful result with no failure path of its own.
 */
using WelreNo.CyleZo.API.Abstractions;
using WelreNo.CyleZo.API.DTO.v1.Response;
using WelreNo.CyleZo.API.Entities.Models;
using WelreNo.CyleZo.API.Messaging;
using Microsoft.EntityFrameworkCore;
using Serilog;
using FluentResults;

namespace WelreNo.CyleZo.API.Queries;

public sealed record GetClassificationPackages : IQuery<IEnumerable<ClassificationPackageResponseDto>>;

public sealed class GetClassificationPackagesHandler : IQueryHandler<GetClassificationPackages, IEnumerable<ClassificationPackageResponseDto>>
{
    private readonly IUuidRepository<ClassificationPackage> _classificationPackagesRepository;
    
    public GetClassificationPackagesHandler(IUuidRepository<ClassificationPackage> classificationPackagesRepository)
    {
        _classificationPackagesRepository = classificationPackagesRepository;
    }
    
    public async ValueTask<Result<IEnumerable<ClassificationPackageResponseDto>>> Handle(
        GetClassificationPackages request, CancellationToken cancellationToken)
    {
        // The whole set is read with no filter or paging, so the response size follows the number
        // of stored packages.
        var packages = await _classificationPackagesRepository.ToListAsync(cancellationToken);

        // Select is deferred here, so each DTO is built only when the caller enumerates the value;
        // an empty list yields an empty successful result.
        return packages.Select(x => new ClassificationPackageResponseDto
        {
            Id = x.Uuid,
            Name = x.NameId
        }).ToResult();
    }
}
