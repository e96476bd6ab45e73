using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Lab.Infrastructure;

#nullable disable

namespace Lab.Infrastructure.Migrations
{
    [DbContext(typeof(LabDbContext))]
    [Migration("20261208085512_AddLicenseAndInterpretations")]
    public partial class AddLicenseAndInterpretations : Migration
    {
    }
}
