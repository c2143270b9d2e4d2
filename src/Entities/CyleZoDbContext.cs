/*
 * Maps the user, facility, specialist, patient, template, training and classification package rows
 * to their tables, with a unique index on every Uuid column. Users and facilities are joined
 * through UserFacility rows keyed by Guid, and each specialist and patient hangs off one such
 * link. Cascade and set-null rules decide what removing a row takes with it. The two sealed
 * subclasses let each provider get its own typed options while sharing this model.
 */
using Microsoft.EntityFrameworkCore;
using WelreNo.CyleZo.API.Abstractions;
using WelreNo.CyleZo.API.Entities.Models;

namespace WelreNo.CyleZo.API.Entities;

/// <summary>The model that the SQLite and MariaDB contexts share; it is the unit of work.</summary>
public abstract class CyleZoDbContext(DbContextOptions options) : DbContext(options), IUnitOfWork
{
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<User>().ToTable("Users").HasIndex(u => u.Uuid).IsUnique();
        modelBuilder.Entity<Facility>().ToTable("Facilities").HasIndex(f => f.Uuid).IsUnique();
        modelBuilder.Entity<UserFacility>(e =>
        {
            e.ToTable("UserFacilities");
            // The foreign key targets User.Uuid instead of Id, which makes Uuid an alternate key.
            // Deleting a user or facility deletes its links, and through them the specialists and
            // patients on those links.
            e.HasOne(uf => uf.User).WithMany(u => u.UserFacilities).HasForeignKey(uf => uf.UserId)
                .HasPrincipalKey(u => u.Uuid).OnDelete(DeleteBehavior.Cascade);
            e.HasOne(uf => uf.Facility).WithMany(f => f.UserFacilities).HasForeignKey(uf => uf.FacilityId)
                .HasPrincipalKey(f => f.Uuid).OnDelete(DeleteBehavior.Cascade);
            // Queries for links load their user and facility, and queries for specialists and
            // patients load their link, with no explicit Include needed.
            e.Navigation(uf => uf.User).AutoInclude();
            e.Navigation(uf => uf.Facility).AutoInclude();
        });
        modelBuilder.Entity<Specialist>(e =>
        {
            e.ToTable("Specialists").HasIndex(s => s.Uuid).IsUnique();
            e.HasOne(s => s.UserFacility).WithMany().HasForeignKey(s => s.UserFacilityId).OnDelete(DeleteBehavior.Cascade);
            e.Navigation(s => s.UserFacility).AutoInclude();
        });
        modelBuilder.Entity<Patient>(e =>
        {
            e.ToTable("Patients").HasIndex(p => p.Uuid).IsUnique();
            e.HasOne(p => p.UserFacility).WithMany().HasForeignKey(p => p.UserFacilityId).OnDelete(DeleteBehavior.Cascade);
            // Removing a specialist keeps its patients and clears their SpecialistId. Trainings
            // that name that specialist are cleared the same way.
            e.HasOne(p => p.Specialist).WithMany(s => s.Patients).HasForeignKey(p => p.SpecialistId).OnDelete(DeleteBehavior.SetNull);
            e.Navigation(p => p.UserFacility).AutoInclude();
        });
        modelBuilder.Entity<TrainingTemplate>().ToTable("TrainingTemplates").HasIndex(t => t.Uuid).IsUnique();
        modelBuilder.Entity<Training>(e =>
        {
            e.ToTable("Trainings").HasIndex(t => t.Uuid).IsUnique();
            e.HasOne(t => t.Patient).WithMany(p => p.Trainings).HasForeignKey(t => t.PatientId).OnDelete(DeleteBehavior.Cascade);
            // Restrict blocks deleting a template while any training still uses it.
            e.HasOne(t => t.TrainingTemplate).WithMany().HasForeignKey(t => t.TrainingTemplateId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne(t => t.Specialist).WithMany().HasForeignKey(t => t.SpecialistId).OnDelete(DeleteBehavior.SetNull);
        });
        modelBuilder.Entity<ClassificationPackage>().ToTable("ClassificationPackages").HasIndex(c => c.Uuid).IsUnique();
    }
}

/// <summary>
/// These empty subclasses give SQLite and MariaDB distinct context types with their own options, so
/// Database can build either one behind the shared base.
/// </summary>
public sealed class SqLiteDbContext(DbContextOptions<SqLiteDbContext> options) : CyleZoDbContext(options);

public sealed class MariaDbContext(DbContextOptions<MariaDbContext> options) : CyleZoDbContext(options);
