/*
 * Implements the repository interfaces over the shared context's DbSet for T. Database registers
 * this one class for all three repository interfaces, so a single scoped context backs all of them
 * within a request. Add and Remove only stage changes, which are written when the context saves.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using WelreNo.CyleZo.API.Abstractions;
using WelreNo.CyleZo.API.Entities.Models;

namespace WelreNo.CyleZo.API.Entities.Repositories;

/// <summary>The EF Core repository behind every repository interface.</summary>
public sealed class Repository<T>(CyleZoDbContext context) : IUuidRepository<T>, IManyToManyJunctionRepository<T>
    where T : Entity
{
    private DbSet<T> Set => context.Set<T>();

    public Task<List<T>> ToListAsync(CancellationToken cancellationToken) => Set.ToListAsync(cancellationToken);

    /// <summary>
    /// The caller's function shapes the query with filters, includes or ordering before it runs;
    /// passing q =&gt; q runs it unchanged.
    /// </summary>
    public Task<List<T>> ToListAsync(Func<IQueryable<T>, IQueryable<T>> request, CancellationToken cancellationToken) =>
        request(Set).ToListAsync(cancellationToken);

    public Task<int> CountAsync(Expression<Func<T, bool>> predicate, CancellationToken cancellationToken) =>
        Set.CountAsync(predicate, cancellationToken);

    /// <summary>
    /// Throws when more than one row matches, unlike FirstOrDefaultAsync.
    /// </summary>
    public Task<T?> SingleOrDefaultAsync(Expression<Func<T, bool>> predicate, CancellationToken cancellationToken) =>
        Set.SingleOrDefaultAsync(predicate, cancellationToken);

    public Task<T?> FirstOrDefaultAsync(Func<IQueryable<T>, IQueryable<T>> request, CancellationToken cancellationToken) =>
        request(Set).FirstOrDefaultAsync(cancellationToken);

    public Task<List<T>> LoadCollectionAsync<TOwner, TState>(TOwner owner, Func<IQueryable<T>, TState, IQueryable<T>> request,
        TState state, CancellationToken cancellationToken) where TOwner : Entity
    {
        var entry = context.Entry(owner);
        // Takes the owner's first collection navigation whose items are T. First throws when the
        // owner type has no such navigation.
        var navigation = entry.Metadata.GetNavigations().First(n => n.IsCollection && n.TargetEntityType.ClrType == typeof(T));
        return request(entry.Collection<T>(navigation.Name).Query(), state).ToListAsync(cancellationToken);
    }

    public void Add(T entity) => Set.Add(entity);

    public void Remove(T entity) => Set.Remove(entity);

    public Task<T?> GetByIdAsync(Guid uuid, CancellationToken cancellationToken) =>
        GetByIdAsync(uuid, q => q, cancellationToken);

    /// <summary>
    /// EF.Property reads Uuid by name because T is only known to be an Entity. The Uuid filter is
    /// applied after the caller's shaping.
    /// </summary>
    public Task<T?> GetByIdAsync(Guid uuid, Func<IQueryable<T>, IQueryable<T>> request, CancellationToken cancellationToken) =>
        request(Set).FirstOrDefaultAsync(e => EF.Property<Guid>(e, nameof(UuidEntity.Uuid)) == uuid, cancellationToken);
}
