#pragma warning disable CA1814

using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Lab.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class AddSpecimens : Migration
    {
    }
}
