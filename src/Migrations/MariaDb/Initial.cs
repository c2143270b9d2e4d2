using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;

#nullable disable

namespace WelreNo.CyleZo.API.Migrations.MariaDb
{
    /// <inheritdoc />
    [DbContext(typeof(global::WelreNo.CyleZo.API.Entities.MariaDbContext))]
    [Migration("20231107130838_Initial")]
    public partial class Initial : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder) =>
            InitialSchema.Up(migrationBuilder, "MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.IdentityColumn,
                "char(36)", "longtext");

        protected override void Down(MigrationBuilder migrationBuilder) => InitialSchema.Down(migrationBuilder);
    }
}
