/*
 * Defines the stored rows: users and facilities linked by UserFacility under a role, specialists
 * and patients each tied to one link, trainings of a patient built from a template, and
 * classification packages. Rows point at each other by their long database ids. The exception is
 * UserFacility, which points at users and facilities through their Guid Uuid.
 */
namespace WelreNo.CyleZo.API.Entities.Models;

/// <summary>A stored row, keyed by a database-generated id.</summary>
public abstract class Entity
{
    public long Id { get; set; }
}

/// <summary>A stored row that clients name by its Uuid.</summary>
public abstract class UuidEntity : Entity
{
    /// <summary>
    /// A fresh Guid is set whenever an instance is created, so a new row has its client-facing id
    /// before it is saved. Rows read from the database have it overwritten by the stored value.
    /// </summary>
    public Guid Uuid { get; set; } = Guid.NewGuid();
}

/// <summary>
/// EF Core stores this enum as its integer value by default, so reordering the members would change
/// the meaning of stored rows.
/// </summary>
public enum Role
{
    Owner,
    Specialist,
    Patient,
}

public class User : UuidEntity
{
    public string Name { get; set; } = string.Empty;
    public string Username { get; set; } = string.Empty;
    public string? PasswordHash { get; set; }
    public List<UserFacility> UserFacilities { get; set; } = new();
}

public class Facility : UuidEntity
{
    public string Name { get; set; } = string.Empty;
    public List<UserFacility> UserFacilities { get; set; } = new();
}

/// <summary>Links a user to a facility under one role.</summary>
public class UserFacility : Entity
{
    /// <summary>
    /// Holds the user's Uuid, not its long Id, because the context maps this key to User.Uuid.
    /// FacilityId works the same way.
    /// </summary>
    public Guid UserId { get; set; }
    public User User { get; set; } = null!;
    public Guid FacilityId { get; set; }
    public Facility Facility { get; set; } = null!;
    public Role Role { get; set; }
}

public class Specialist : UuidEntity
{
    public long UserFacilityId { get; set; }
    public UserFacility UserFacility { get; set; } = null!;
    public List<Patient> Patients { get; set; } = new();
}

public class Patient : UuidEntity
{
    public long UserFacilityId { get; set; }
    public UserFacility UserFacility { get; set; } = null!;
    /// <summary>
    /// Null when no specialist is assigned; deleting the specialist also leaves it null.
    /// </summary>
    public long? SpecialistId { get; set; }
    public Specialist? Specialist { get; set; }
    public string? GoalOfPhysiotherapy { get; set; }
    public string? Description { get; set; }
    public byte[]? AdditionalData { get; set; }
    public List<Training> Trainings { get; set; } = new();
}

public class TrainingTemplate : UuidEntity
{
    public string Name { get; set; } = string.Empty;
}

public class Training : UuidEntity
{
    public long PatientId { get; set; }
    public Patient Patient { get; set; } = null!;
    public long TrainingTemplateId { get; set; }
    public TrainingTemplate TrainingTemplate { get; set; } = null!;
    public long? SpecialistId { get; set; }
    public Specialist? Specialist { get; set; }
    public DateTime? ScheduledDate { get; set; }
    public string? Comment { get; set; }
    public string? Data { get; set; }
    public DateTime? StartedAt { get; set; }
    public DateTime? FinishedAt { get; set; }
}

public class ClassificationPackage : UuidEntity
{
    public string NameId { get; set; } = string.Empty;
}
