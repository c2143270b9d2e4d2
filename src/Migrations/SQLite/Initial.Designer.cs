#pragma warning disable CS1591

using WelreNo.CyleZo.API.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace WelreNo.CyleZo.API.Migrations.SQLite
{
    public partial class Initial : Migration
    {

    }
}
