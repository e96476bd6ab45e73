#nullable disable

namespace Lab.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class AddResults : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}
