namespace WelreNo.CyleZo.API.Services;

// Only a registration names these; they have no members.
public interface ISpecialAccountService;

public sealed class SpecialAccountService : ISpecialAccountService;

public interface IMailService;

public sealed class MailService : IMailService;
