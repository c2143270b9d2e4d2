/*
 * Declares the query that asks for one facility's info by id.
 */
using WelreNo.CyleZo.API.DTO.v1.Response;
using WelreNo.CyleZo.API.Messaging;
using FluentResults;

namespace WelreNo.CyleZo.API.Queries;

public sealed record GetFacility(Guid FacilityId) : IQuery<FacilityInfoResponseDto>;
