#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Lab.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class AddArchive : Migration
    {
        /// <summary>
        /// AddArchive is the latest migration, so its target model is the model snapshot. Its
        /// UpdateData calls read their column types from it.
        /// </summary>
        protected override void BuildTargetModel(Microsoft.EntityFrameworkCore.ModelBuilder modelBuilder)
            => LabDbContextModelSnapshot.Build(modelBuilder);
    }
}
