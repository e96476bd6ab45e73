/*
 * Gives this migration the public parameterless constructor EF Core needs to create it.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Lab.Infrastructure.Migrations
{
    public partial class AddReports : Migration
    {
        public AddReports() { }
    }

}
