/*
 * Shared body of the Initial migrations. Up creates the eight tables with their keys, unique Uuid
 * indexes and foreign keys, then seeds reference rows; Down drops the tables again. The caller
 * supplies the provider's identity annotation and the column types for the seeded values, so one
 * schema serves each provider. Every table has a generated long Id key plus a public Uuid.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;

namespace WelreNo.CyleZo.API.Migrations;

/// <summary>
/// The tables both Initial migrations create; each provider names its own annotation for
/// database-generated ids and its column types for the reference rows.
/// </summary>
internal static class InitialSchema
{
    public static void Up(MigrationBuilder migrationBuilder, string identityAnnotation, object identityValue,
        string guidType, string textType)
    {
        // Builds each table's Id column: a non-null long carrying the caller's identity
        // annotation, so the database generates its values.
        OperationBuilder<AddColumnOperation> Id(ColumnsBuilder table) =>
            table.Column<long>(nullable: false).Annotation(identityAnnotation, identityValue);

        migrationBuilder.CreateTable("Users", t => new
        {
            Id = Id(t), Uuid = t.Column<Guid>(nullable: false), Name = t.Column<string>(nullable: false),
            Username = t.Column<string>(nullable: false), PasswordHash = t.Column<string>(nullable: true),
        }, constraints: t => t.PrimaryKey("PK_Users", x => x.Id));
        // Facilities, TrainingTemplates and ClassificationPackages share one shape. The tuple sets
        // the column name, so ClassificationPackages stores its name in a NameId column while the
        // builder property is still Name.
        foreach (var (table, nameColumn) in new[] { ("Facilities", "Name"), ("TrainingTemplates", "Name"), ("ClassificationPackages", "NameId") })
        {
            migrationBuilder.CreateTable(table, t => new
            {
                Id = Id(t), Uuid = t.Column<Guid>(nullable: false), Name = t.Column<string>(name: nameColumn, nullable: false),
            }, constraints: t => t.PrimaryKey($"PK_{table}", x => x.Id));
        }

        // These indexes are created before UserFacilities, whose foreign keys reference Users.Uuid
        // and Facilities.Uuid rather than Id, so the referenced columns are already unique.
        foreach (var table in new[] { "Users", "Facilities", "TrainingTemplates", "ClassificationPackages" })
        {
            migrationBuilder.CreateIndex($"IX_{table}_Uuid", table, "Uuid", unique: true);
        }

        migrationBuilder.CreateTable("UserFacilities", t => new
        {
            Id = Id(t), UserId = t.Column<Guid>(nullable: false), FacilityId = t.Column<Guid>(nullable: false),
            Role = t.Column<int>(nullable: false),
        }, constraints: t =>
        {
            t.PrimaryKey("PK_UserFacilities", x => x.Id);
            // Deleting a user or a facility removes its UserFacility rows, and through them the
            // Specialists and Patients built on those rows.
            t.ForeignKey("FK_UserFacilities_Users_UserId", x => x.UserId, "Users", "Uuid", onDelete: ReferentialAction.Cascade);
            t.ForeignKey("FK_UserFacilities_Facilities_FacilityId", x => x.FacilityId, "Facilities", "Uuid", onDelete: ReferentialAction.Cascade);
        });
        migrationBuilder.CreateTable("Specialists", t => new
        {
            Id = Id(t), Uuid = t.Column<Guid>(nullable: false), UserFacilityId = t.Column<long>(nullable: false),
        }, constraints: t =>
        {
            t.PrimaryKey("PK_Specialists", x => x.Id);
            t.ForeignKey("FK_Specialists_UserFacilities_UserFacilityId", x => x.UserFacilityId, "UserFacilities", "Id", onDelete: ReferentialAction.Cascade);
        });
        migrationBuilder.CreateTable("Patients", t => new
        {
            Id = Id(t), Uuid = t.Column<Guid>(nullable: false), UserFacilityId = t.Column<long>(nullable: false),
            SpecialistId = t.Column<long>(nullable: true), GoalOfPhysiotherapy = t.Column<string>(nullable: true),
            Description = t.Column<string>(nullable: true), AdditionalData = t.Column<byte[]>(nullable: true),
        }, constraints: t =>
        {
            t.PrimaryKey("PK_Patients", x => x.Id);
            t.ForeignKey("FK_Patients_UserFacilities_UserFacilityId", x => x.UserFacilityId, "UserFacilities", "Id", onDelete: ReferentialAction.Cascade);
            // Deleting a specialist keeps the patient and clears SpecialistId; Trainings do the
            // same.
            t.ForeignKey("FK_Patients_Specialists_SpecialistId", x => x.SpecialistId, "Specialists", "Id", onDelete: ReferentialAction.SetNull);
        });
        migrationBuilder.CreateTable("Trainings", t => new
        {
            Id = Id(t), Uuid = t.Column<Guid>(nullable: false), PatientId = t.Column<long>(nullable: false),
            TrainingTemplateId = t.Column<long>(nullable: false), SpecialistId = t.Column<long>(nullable: true),
            ScheduledDate = t.Column<DateTime>(nullable: true), Comment = t.Column<string>(nullable: true),
            Data = t.Column<string>(nullable: true), StartedAt = t.Column<DateTime>(nullable: true),
            FinishedAt = t.Column<DateTime>(nullable: true),
        }, constraints: t =>
        {
            t.PrimaryKey("PK_Trainings", x => x.Id);
            t.ForeignKey("FK_Trainings_Patients_PatientId", x => x.PatientId, "Patients", "Id", onDelete: ReferentialAction.Cascade);
            // Restrict blocks deleting a training template while any training refers to it. By
            // contrast, the cascade from Patients removes a patient's trainings.
            t.ForeignKey("FK_Trainings_TrainingTemplates_TrainingTemplateId", x => x.TrainingTemplateId, "TrainingTemplates", "Id", onDelete: ReferentialAction.Restrict);
            t.ForeignKey("FK_Trainings_Specialists_SpecialistId", x => x.SpecialistId, "Specialists", "Id", onDelete: ReferentialAction.SetNull);
        });
        // With this loop, every entity table has a unique index on Uuid, so no two rows of a table
        // share a Uuid.
        foreach (var table in new[] { "Specialists", "Patients", "Trainings" })
        {
            migrationBuilder.CreateIndex($"IX_{table}_Uuid", table, "Uuid", unique: true);
        }

        // Seeds two training templates and one classification package with fixed Uuids. The
        // caller's guidType and textType give the column types for these values, one per column in
        // order.
        migrationBuilder.InsertData("TrainingTemplates", new[] { "Uuid", "Name" }, new[] { guidType, textType }, new object[,]
        {
            { new Guid("5d1c7e3a-8f0b-4b8e-9a51-0c2f6d7e1a01"), "Gait training" },
            { new Guid("5d1c7e3a-8f0b-4b8e-9a51-0c2f6d7e1a02"), "Balance training" },
        });
        migrationBuilder.InsertData("ClassificationPackages", new[] { "Uuid", "NameId" }, new[] { guidType, textType }, new object[,]
        {
            { new Guid("9b0e4f6c-2a7d-4c3e-8f15-3e6a1b2c4d01"), "gait" },
        });
    }

    public static void Down(MigrationBuilder migrationBuilder)
    {
        // Drops dependent tables before the tables they reference, the reverse of creation, so no
        // foreign key still points at a dropped table.
        foreach (var table in new[] { "Trainings", "Patients", "Specialists", "UserFacilities", "ClassificationPackages", "TrainingTemplates", "Facilities", "Users" })
        {
            migrationBuilder.DropTable(table);
        }
    }
}
