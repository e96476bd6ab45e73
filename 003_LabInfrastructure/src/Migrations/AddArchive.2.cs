#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Lab.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class AddArchive : Migration
    {
    }
}
