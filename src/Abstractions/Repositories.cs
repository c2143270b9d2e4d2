using System.Linq.Expressions;
using WelreNo.CyleZo.API.Entities.Models;

namespace WelreNo.CyleZo.API.Abstractions;

/// <summary>Reads and writes the rows of one entity type.</summary>
public interface IRepository<T> where T : Entity
{
    Task<List<T>> ToListAsync(CancellationToken cancellationToken);

    Task<List<T>> ToListAsync(Func<IQueryable<T>, IQueryable<T>> request, CancellationToken cancellationToken);

    Task<int> CountAsync(Expression<Func<T, bool>> predicate, CancellationToken cancellationToken);

    Task<T?> SingleOrDefaultAsync(Expression<Func<T, bool>> predicate, CancellationToken cancellationToken);

    Task<T?> FirstOrDefaultAsync(Func<IQueryable<T>, IQueryable<T>> request, CancellationToken cancellationToken);

    /// <summary>Loads the rows of <typeparamref name="T"/> that <paramref name="owner"/> holds in its collection.</summary>
    Task<List<T>> LoadCollectionAsync<TOwner, TState>(TOwner owner, Func<IQueryable<T>, TState, IQueryable<T>> request,
        TState state, CancellationToken cancellationToken) where TOwner : Entity;

    void Add(T entity);

    void Remove(T entity);
}

/// <summary>Look-ups by the Uuid that clients know a row by.</summary>
public interface IUuidRepository<T> : IRepository<T> where T : Entity
{
    Task<T?> GetByIdAsync(Guid uuid, CancellationToken cancellationToken);

    Task<T?> GetByIdAsync(Guid uuid, Func<IQueryable<T>, IQueryable<T>> request, CancellationToken cancellationToken);
}

/// <summary>The rows that join two entities.</summary>
public interface IManyToManyJunctionRepository<T> : IRepository<T> where T : Entity
{
}

public interface IUnitOfWork
{
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}

public interface IDateTimeProvider
{
    DateTime UtcNow { get; }
}

public sealed class DateTimeProvider : IDateTimeProvider
{
    public DateTime UtcNow => DateTime.UtcNow;
}
