using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Lab.Infrastructure.Migrations;

[DbContext(typeof(LabDbContext))]
[Migration("20261207094034_AddTestSetup")]
public partial class AddTestSetup : Migration
{
}
