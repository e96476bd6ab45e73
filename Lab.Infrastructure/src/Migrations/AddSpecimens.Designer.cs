#pragma warning disable CA1814

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Lab.Infrastructure.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(LabDbContext))]
    [Migration("20261207100512_AddSpecimens")]
    public partial class AddSpecimens : Migration
    {
    }
}
