using FluentResults;

namespace WelreNo.CyleZo.API.Messaging;

/// <summary>A command that answers a plain <see cref="Result"/>.</summary>
public interface ICommand : global::Mediator.ICommand<Result>;

/// <summary>A command that answers a <see cref="Result{T}"/>.</summary>
public interface ICommand<T> : global::Mediator.ICommand<Result<T>>;

/// <summary>A query that answers a <see cref="Result{T}"/>.</summary>
public interface IQuery<T> : global::Mediator.IQuery<Result<T>>;

public interface ICommandHandler<in TCommand> : global::Mediator.ICommandHandler<TCommand, Result>
    where TCommand : ICommand;

public interface ICommandHandler<in TCommand, T> : global::Mediator.ICommandHandler<TCommand, Result<T>>
    where TCommand : ICommand<T>;

public interface IQueryHandler<in TQuery, T> : global::Mediator.IQueryHandler<TQuery, Result<T>>
    where TQuery : IQuery<T>;
