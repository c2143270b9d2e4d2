using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelreNo.CyleZo.API.Migrations.SQLite
{
    /// <inheritdoc />
    [DbContext(typeof(global::WelreNo.CyleZo.API.Entities.SqLiteDbContext))]
    [Migration("20231107130838_Initial")]
    public partial class Initial : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder) =>
            InitialSchema.Up(migrationBuilder, "Sqlite:Autoincrement", true, "TEXT", "TEXT");

        protected override void Down(MigrationBuilder migrationBuilder) => InitialSchema.Down(migrationBuilder);
    }
}
