#pragma warning disable CS1591

using WelreNo.CyleZo.API.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace WelreNo.CyleZo.API.Migrations.SQLite
{
    [DbContext(typeof(SqLiteDbContext))]
    [Migration("20231107130838_Initial")]
    public partial class Initial : Migration
    {

    }
}
