using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace WelreNo.CyleZo.API.Migrations.MariaDb
{
    /// <inheritdoc />
    public partial class Initial : Migration
    {
    }
}
