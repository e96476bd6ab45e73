#pragma warning disable CA1861
#pragma warning disable CS0618
#pragma warning disable MA0009
#pragma warning disable IDE0079
#pragma warning disable IDE1006

#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using NpgsqlTypes;

namespace Lab.Infrastructure.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(LabDbContext))]
    [Migration("20261207075345_AddCatalogAndOrders")]
    public partial class AddCatalogAndOrders : Migration
    {
    }
}
