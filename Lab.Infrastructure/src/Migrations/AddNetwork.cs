/*
 * Creates the idempotent_requests table. Each row holds a request key, the user, the HTTP method,
 * the path and a 64-character body hash, plus the response status, content type and bytes once the
 * request completes. Up builds the table and two indexes. Down drops the table, which removes its
 * indexes and foreign key with it.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Lab.Infrastructure.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(LabDbContext))]
    [Migration("20261208112405_AddNetwork")]
    public partial class AddNetwork : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Key alone is the primary key, so the same key sent by two different users collides
            // instead of forming two rows. BodyHash is fixed-length character(64), so PostgreSQL
            // pads shorter values with spaces.
            migrationBuilder.CreateTable(
                name: "idempotent_requests",
                columns: table => new
                {
                    Key = table.Column<string>(type: "character varying(80)", maxLength: 80, nullable: false),
                    UserId = table.Column<Guid>(type: "uuid", nullable: false),
                    Method = table.Column<string>(type: "character varying(10)", maxLength: 10, nullable: false),
                    Path = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: false),
                    BodyHash = table.Column<string>(type: "character(64)", fixedLength: true, maxLength: 64, nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    CompletedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    Status = table.Column<int>(type: "integer", nullable: true),
                    ContentType = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                    Response = table.Column<byte[]>(type: "bytea", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_idempotent_requests", x => x.Key);
                    // A row is either pending, with CompletedAt and Status both NULL, or
                    // completed, with both set. Setting only one of them, such as Status 200 with
                    // CompletedAt NULL, fails the check.
                    table.CheckConstraint("ck_idempotent_requests_done", "(\"CompletedAt\" IS NULL) = (\"Status\" IS NULL)");
                    table.ForeignKey(
                        name: "FK_idempotent_requests_users_UserId",
                        column: x => x.UserId,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // CreatedAt is indexed for queries filtered or ordered by creation time, and UserId is
            // indexed for lookups through the foreign key.
            migrationBuilder.CreateIndex(
                name: "IX_idempotent_requests_CreatedAt",
                table: "idempotent_requests",
                column: "CreatedAt");

            migrationBuilder.CreateIndex(
                name: "IX_idempotent_requests_UserId",
                table: "idempotent_requests",
                column: "UserId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "idempotent_requests");
        }
    }
}
