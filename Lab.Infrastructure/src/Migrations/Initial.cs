/*
 * Builds the starting PostgreSQL schema for the laboratory system and fills it with fixed
 * reference data. Up runs in three phases: it creates a sequence, then the tables (each parent
 * table before any table whose foreign key points at it), then indexes, and finally inserts
 * departments, roles, permissions and the role-to-permission grants. Seed rows carry fixed keys
 * and timestamps, so every database built from this step holds the same identifiers. Down undoes
 * Up in the reverse dependency order, dropping child tables before the users and roles tables they
 * point at, and removes the sequence last.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Lab.Infrastructure.Migrations
{
    /// <summary>
    /// The core tables the later migrations build on: users, roles and permissions, sessions,
    /// departments, patients, referring doctors, the laboratory settings and images, and the audit
    /// log, with the seeded roles, permissions and departments.
    /// </summary>
    [DbContext(typeof(LabDbContext))]
    [Migration("20261207071210_Initial")]
    public partial class Initial : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The sequence comes before every table and is dropped last in Down. No column in this
            // step takes a default from it, so numbers are drawn only when a caller asks it for
            // the next value. It uses PostgreSQL's default settings, so it starts at 1 and counts
            // up by 1.
            migrationBuilder.CreateSequence(
                name: "patient_numbers");

            // Departments have no foreign keys, so this table can be created first. The unique
            // index on Code is added further down, once all tables exist.
            migrationBuilder.CreateTable(
                name: "departments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Code = table.Column<string>(type: "character varying(16)", maxLength: 16, nullable: false),
                    NameEn = table.Column<string>(type: "character varying(120)", maxLength: 120, nullable: false),
                    NameKu = table.Column<string>(type: "character varying(120)", maxLength: 120, nullable: false),
                    NameAr = table.Column<string>(type: "character varying(120)", maxLength: 120, nullable: false),
                    SortOrder = table.Column<int>(type: "integer", nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    RequiresSpecialistApproval = table.Column<bool>(type: "boolean", nullable: false),
                    ApprovedBy = table.Column<string>(type: "character varying(120)", maxLength: 120, nullable: true),
                    ApprovedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // The key is the Guid Id, not Code. Other tables that refer to a department
                    // store this Id, so renaming a department's Code does not break those links.
                    table.PrimaryKey("PK_departments", x => x.Id);
                });

            // Each image is stored inline as bytes together with its MIME type. The table has no
            // Id column; the Kind string is the only identity of a row.
            migrationBuilder.CreateTable(
                name: "laboratory_images",
                columns: table => new
                {
                    Kind = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    ContentType = table.Column<string>(type: "character varying(40)", maxLength: 40, nullable: false),
                    Data = table.Column<byte[]>(type: "bytea", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    // Because Kind is the primary key, each kind holds at most one image. Storing
                    // a second image of the same kind must update the existing row, since a plain
                    // insert fails on the key.
                    table.PrimaryKey("PK_laboratory_images", x => x.Kind);
                    // octet_length counts bytes, not characters, and 1048576 is 1024 × 1024, so
                    // the largest allowed image is 1 MiB. For example, a 1,048,576-byte file
                    // passes, and a 1,048,577-byte file is rejected by the database before the row
                    // is stored.
                    table.CheckConstraint("ck_laboratory_images_size", "octet_length(\"Data\") <= 1048576");
                });

            // One row describes the laboratory's name in several languages, its default language,
            // currency, time zone and contact details, plus the TenantId and IsDemo flags. Name is
            // required, while NameEn and NameAr may be null. No constraint here limits the table
            // to a single row.
            migrationBuilder.CreateTable(
                name: "laboratory_settings",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    NameEn = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                    NameAr = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                    DefaultLanguage = table.Column<string>(type: "character varying(2)", maxLength: 2, nullable: false),
                    Currency = table.Column<string>(type: "character varying(3)", maxLength: 3, nullable: false),
                    TimeZone = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    Address = table.Column<string>(type: "character varying(400)", maxLength: 400, nullable: true),
                    Phone = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: true),
                    Email = table.Column<string>(type: "character varying(120)", maxLength: 120, nullable: true),
                    TenantId = table.Column<Guid>(type: "uuid", nullable: false),
                    IsDemo = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // xmin, declared as a row version above, stands for PostgreSQL's xmin system
                    // column, which changes with every update of a row. EF Core adds it to the
                    // WHERE clause of updates and deletes, so two writers editing the same
                    // settings cannot silently overwrite each other.
                    table.PrimaryKey("PK_laboratory_settings", x => x.Id);
                });

            // A permission is identified only by its dotted Code. Area groups the codes into four
            // buckets: system, finance, clinical and stock.
            migrationBuilder.CreateTable(
                name: "permissions",
                columns: table => new
                {
                    Code = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Area = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false)
                },
                constraints: table =>
                {
                    // The text Code itself is the primary key, so role_permissions can store the
                    // readable code directly instead of a surrogate id.
                    table.PrimaryKey("PK_permissions", x => x.Code);
                });

            // NameKey sits next to Name with the same 150-character limit and gets its own index
            // further down, so lookups can match on the key rather than on the display name. The
            // code that fills NameKey is not part of this migration.
            migrationBuilder.CreateTable(
                name: "referring_doctors",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "character varying(150)", maxLength: 150, nullable: false),
                    NameKey = table.Column<string>(type: "character varying(150)", maxLength: 150, nullable: false),
                    Specialty = table.Column<string>(type: "character varying(120)", maxLength: 120, nullable: true),
                    Phone = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: true),
                    Workplace = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // Referring doctors have no foreign keys to or from any table created here, so
                    // this table can be created and dropped on its own.
                    table.PrimaryKey("PK_referring_doctors", x => x.Id);
                });

            // Role names are kept in English, Kurdish and Arabic. Code is the stable identifier,
            // and it is made unique by IX_roles_Code.
            migrationBuilder.CreateTable(
                name: "roles",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Code = table.Column<string>(type: "character varying(40)", maxLength: 40, nullable: false),
                    NameEn = table.Column<string>(type: "character varying(120)", maxLength: 120, nullable: false),
                    NameKu = table.Column<string>(type: "character varying(120)", maxLength: 120, nullable: false),
                    NameAr = table.Column<string>(type: "character varying(120)", maxLength: 120, nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // As in the other versioned tables, xmin acts as the optimistic concurrency
                    // token for role rows.
                    table.PrimaryKey("PK_roles", x => x.Id);
                });

            // Besides the profile fields, a user row holds the login state: the password hash, a
            // forced-change flag, a failed-login counter, an optional lock-out time and the last
            // login and password-change times. The nullable timestamps stay null until the
            // matching event first happens.
            migrationBuilder.CreateTable(
                name: "users",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Username = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    DisplayName = table.Column<string>(type: "character varying(120)", maxLength: 120, nullable: false),
                    PasswordHash = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    MustChangePassword = table.Column<bool>(type: "boolean", nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    FailedLogins = table.Column<int>(type: "integer", nullable: false),
                    LockedUntil = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    LastLoginAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    PasswordChangedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // users is the parent of sessions, audit_events, patients (through CreatedBy),
                    // user_departments and user_roles, so it must exist before any of them is
                    // created.
                    table.PrimaryKey("PK_users", x => x.Id);
                });

            // This is the first table with a foreign key, so it comes after roles. Its
            // PermissionCode is plain text rather than the varchar(60) used in permissions, and
            // only RoleId is declared as a foreign key.
            migrationBuilder.CreateTable(
                name: "role_permissions",
                columns: table => new
                {
                    RoleId = table.Column<Guid>(type: "uuid", nullable: false),
                    PermissionCode = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    // The key leads with PermissionCode, so it serves lookups by permission code.
                    // Finding all permissions of one role relies on the separate RoleId index
                    // created later. The composite key also stops the same grant from being stored
                    // twice.
                    table.PrimaryKey("PK_role_permissions", x => new { x.PermissionCode, x.RoleId });
                    // Cascade means that deleting a role also deletes its permission grants, so a
                    // delete of a role never fails because of role_permissions rows.
                    table.ForeignKey(
                        name: "FK_role_permissions_roles_RoleId",
                        column: x => x.RoleId,
                        principalTable: "roles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Audit ids come from a PostgreSQL identity column declared BY DEFAULT. The database
            // supplies the next bigint when none is given, but an explicit id is still accepted.
            // Changes holds jsonb, so its content must be valid JSON, and it may also be null.
            migrationBuilder.CreateTable(
                name: "audit_events",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    OccurredAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    ActorUserId = table.Column<Guid>(type: "uuid", nullable: true),
                    Action = table.Column<string>(type: "character varying(80)", maxLength: 80, nullable: false),
                    Entity = table.Column<string>(type: "character varying(80)", maxLength: 80, nullable: false),
                    EntityId = table.Column<string>(type: "character varying(80)", maxLength: 80, nullable: true),
                    Reason = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    Changes = table.Column<string>(type: "jsonb", nullable: true)
                },
                constraints: table =>
                {
                    // Rows are ordered by the identity Id as they are inserted, and OccurredAt
                    // gets its own index for time-range queries.
                    table.PrimaryKey("PK_audit_events", x => x.Id);
                    // Restrict blocks deleting a user who appears as an actor in any audit row, so
                    // the audit trail cannot lose its link to a user. ActorUserId may be null, and
                    // such rows reference no user at all.
                    table.ForeignKey(
                        name: "FK_audit_events_users_ActorUserId",
                        column: x => x.ActorUserId,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // PatientNo is a short string of up to 20 characters that is made unique by an index
            // below. A patient's age is stored either as a birth date or as a value with a unit
            // and the day it was recorded, and the check below keeps these two forms apart.
            // NameKey and PhoneKey are indexed next to the display fields.
            migrationBuilder.CreateTable(
                name: "patients",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    PatientNo = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    FullName = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    NameKey = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    Sex = table.Column<string>(type: "character varying(10)", maxLength: 10, nullable: false),
                    BirthDate = table.Column<DateOnly>(type: "date", nullable: true),
                    AgeValue = table.Column<int>(type: "integer", nullable: true),
                    AgeUnit = table.Column<string>(type: "character varying(1)", maxLength: 1, nullable: true),
                    AgeRecordedOn = table.Column<DateOnly>(type: "date", nullable: true),
                    Phone = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: true),
                    PhoneKey = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: true),
                    Address = table.Column<string>(type: "character varying(400)", maxLength: 400, nullable: true),
                    Notes = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: true),
                    CreatedBy = table.Column<Guid>(type: "uuid", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // The patient's Guid Id is the key other tables use, while PatientNo is the
                    // unique number people see.
                    table.PrimaryKey("PK_patients", x => x.Id);
                    // Exactly one of two forms must hold. In the first, BirthDate is set and all
                    // three age columns are null. In the second, BirthDate is null and AgeValue ≥
                    // 0 with an AgeUnit of y, m or d and an AgeRecordedOn date. For example, a
                    // null BirthDate with AgeValue 3, AgeUnit 'm' and AgeRecordedOn set passes;
                    // AgeValue 0 also passes. A row with both a birth date and an age, with
                    // neither, or with AgeUnit 'w' is rejected.
                    table.CheckConstraint("ck_patients_birth_or_age", "(\"BirthDate\" IS NOT NULL AND \"AgeValue\" IS NULL AND \"AgeUnit\" IS NULL AND \"AgeRecordedOn\" IS NULL) OR (\"BirthDate\" IS NULL AND \"AgeValue\" IS NOT NULL AND \"AgeValue\" >= 0 AND \"AgeUnit\" IN ('y','m','d') AND \"AgeRecordedOn\" IS NOT NULL)");
                    // Sex must be exactly one of three lowercase strings. Because the comparison
                    // is case-sensitive, 'Male' or an empty string fails the insert.
                    table.CheckConstraint("ck_patients_sex", "\"Sex\" IN ('male','female','unknown')");
                    // Restrict stops deleting a user who is still recorded as the creator of any
                    // patient. A null CreatedBy is allowed and references no user.
                    table.ForeignKey(
                        name: "FK_patients_users_CreatedBy",
                        column: x => x.CreatedBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // A session row stores a hash of the token, never the token itself. It also records
            // the user, when the session was created, when it was last seen and when it expires,
            // an optional revocation time and a client name. A null RevokedAt marks a session that
            // has not been revoked.
            migrationBuilder.CreateTable(
                name: "sessions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    TokenHash = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    UserId = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    LastSeenAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    ExpiresAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    RevokedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    ClientName = table.Column<string>(type: "character varying(120)", maxLength: 120, nullable: true)
                },
                constraints: table =>
                {
                    // Sessions use a Guid key. The unique TokenHash index below is how a session
                    // is found from a presented token.
                    table.PrimaryKey("PK_sessions", x => x.Id);
                    // Cascade means that deleting a user removes all of that user's sessions. No
                    // session can be left pointing at a missing user.
                    table.ForeignKey(
                        name: "FK_sessions_users_UserId",
                        column: x => x.UserId,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // This join table links users to departments, and each pair can appear only once.
            migrationBuilder.CreateTable(
                name: "user_departments",
                columns: table => new
                {
                    UserId = table.Column<Guid>(type: "uuid", nullable: false),
                    DepartmentId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    // The key leads with UserId, so it covers lookups of one user's departments.
                    // No separate index on DepartmentId is created here.
                    table.PrimaryKey("PK_user_departments", x => new { x.UserId, x.DepartmentId });
                    // Only UserId is declared as a foreign key in this table. Deleting a user
                    // cascades away that user's department links.
                    table.ForeignKey(
                        name: "FK_user_departments_users_UserId",
                        column: x => x.UserId,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // This join table assigns roles to users. Both sides are foreign keys, so a row can
            // only link a user and a role that both exist.
            migrationBuilder.CreateTable(
                name: "user_roles",
                columns: table => new
                {
                    UserId = table.Column<Guid>(type: "uuid", nullable: false),
                    RoleId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key (UserId, RoleId) stops a role from being given to the same
                    // user twice, and it serves lookups by user.
                    table.PrimaryKey("PK_user_roles", x => new { x.UserId, x.RoleId });
                    // Deleting a role removes every assignment of that role, so the delete is not
                    // blocked by users who still hold it.
                    table.ForeignKey(
                        name: "FK_user_roles_roles_RoleId",
                        column: x => x.RoleId,
                        principalTable: "roles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a user removes that user's role assignments. Together with the
                    // cascades on sessions and user_departments, deleting a user is blocked only
                    // by audit_events and patients rows that still reference it.
                    table.ForeignKey(
                        name: "FK_user_roles_users_UserId",
                        column: x => x.UserId,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // PostgreSQL does not index foreign key columns automatically. This index supports
            // finding the audit rows of one actor and the check run when a user is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_audit_events_ActorUserId",
                table: "audit_events",
                column: "ActorUserId");

            // Supports queries and ordering of the audit log by time.
            migrationBuilder.CreateIndex(
                name: "IX_audit_events_OccurredAt",
                table: "audit_events",
                column: "OccurredAt");

            // Unique, so two departments can never share a Code. The seeded rows below each use a
            // distinct four-letter code.
            migrationBuilder.CreateIndex(
                name: "IX_departments_Code",
                table: "departments",
                column: "Code",
                unique: true);

            // Supports listing or filtering patients by when they were registered.
            migrationBuilder.CreateIndex(
                name: "IX_patients_CreatedAt",
                table: "patients",
                column: "CreatedAt");

            // Indexes the foreign key to users for lookups by creator and for the Restrict check
            // when a user is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_patients_CreatedBy",
                table: "patients",
                column: "CreatedBy");

            // Not unique, so many patients may share the same NameKey. The index only speeds up
            // matching on it.
            migrationBuilder.CreateIndex(
                name: "IX_patients_NameKey",
                table: "patients",
                column: "NameKey");

            // Unique, so a second patient with the same PatientNo fails on insert. Whatever
            // assigns the numbers must therefore never repeat a value.
            migrationBuilder.CreateIndex(
                name: "IX_patients_PatientNo",
                table: "patients",
                column: "PatientNo",
                unique: true);

            // Not unique, because several patients may share a phone. PhoneKey is nullable, and
            // rows with a null PhoneKey are still stored in the index.
            migrationBuilder.CreateIndex(
                name: "IX_patients_PhoneKey",
                table: "patients",
                column: "PhoneKey");

            // Non-unique lookup index on the referring doctor's NameKey, which serves the same
            // purpose as the patient name index.
            migrationBuilder.CreateIndex(
                name: "IX_referring_doctors_NameKey",
                table: "referring_doctors",
                column: "NameKey");

            // Needed because the composite key of role_permissions leads with PermissionCode.
            // Without it, finding a role's permissions or running the cascade when a role is
            // deleted would scan the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_role_permissions_RoleId",
                table: "role_permissions",
                column: "RoleId");

            // Unique role codes, so role assignments and checks can refer to a role by its Code.
            migrationBuilder.CreateIndex(
                name: "IX_roles_Code",
                table: "roles",
                column: "Code",
                unique: true);

            // Unique, so a token hash can only ever resolve to a single session row.
            migrationBuilder.CreateIndex(
                name: "IX_sessions_TokenHash",
                table: "sessions",
                column: "TokenHash",
                unique: true);

            // The index leads with UserId and then RevokedAt, so it serves queries for one user's
            // sessions filtered by revocation state, for example a user's sessions where RevokedAt
            // is null.
            migrationBuilder.CreateIndex(
                name: "IX_sessions_UserId_RevokedAt",
                table: "sessions",
                columns: new[] { "UserId", "RevokedAt" });

            // The key of user_roles leads with UserId, so this index covers the reverse lookup of
            // all users who hold a given role, as well as the cascade run when a role is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_user_roles_RoleId",
                table: "user_roles",
                column: "RoleId");

            // Unique usernames: registering a second user with an existing Username fails in the
            // database. The comparison is case-sensitive, so names that differ only in letter case
            // count as different.
            migrationBuilder.CreateIndex(
                name: "IX_users_Username",
                table: "users",
                column: "Username",
                unique: true);

            // Seeds 20 departments, each with a fixed Id, the same fixed creation and update time,
            // and no approval data. SortOrder runs from 10 to 200 in steps of 10, while the rows
            // are listed by Id rather than by that order. In every seeded row IsActive is the
            // opposite of RequiresSpecialistApproval, so only CHEM (10), HORM (20), PARA (30) and
            // HEMA (40) start out active.
            migrationBuilder.InsertData(
                table: "departments",
                columns: new[] { "Id", "ApprovedAt", "ApprovedBy", "Code", "CreatedAt", "IsActive", "NameAr", "NameEn", "NameKu", "RequiresSpecialistApproval", "SortOrder", "UpdatedAt" },
                columnTypes: new[] { "uuid", "timestamp with time zone", "character varying(120)", "character varying(16)", "timestamp with time zone", "boolean", "character varying(120)", "character varying(120)", "character varying(120)", "boolean", "integer", "timestamp with time zone" },
                values: new object[,]
                {
                    { new Guid("05ba7d68-a542-cb36-920e-064baad91935"), null, null, "BBNK", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), false, "بنك الدم", "Blood Bank", "بانکی خوێن", true, 180, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("060a36e1-fb85-9b34-877a-2d5f5cc4c675"), null, null, "COAG", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), false, "تخثر الدم", "Coagulation", "مەیینی خوێن", true, 120, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("0a06c485-b880-d53a-b130-4ae1a97b258d"), null, null, "PARA", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), true, "علم الطفيليات", "Parasitology", "مشەخۆرناسی", false, 30, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("1eec24b8-a8b1-5d35-bf6b-2126120c42c4"), null, null, "BFLD", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), false, "تحليل سوائل الجسم", "Body Fluid Analysis", "شلەکانی جەستە", true, 200, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("38271735-6225-5533-8820-ac837d8d3bf0"), null, null, "GENE", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), false, "علم الوراثة", "Genetics", "بۆماوەناسی", true, 140, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("3d6bb930-1302-cf3c-8fef-2d8a506a40ab"), null, null, "HEMA", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), true, "أمراض الدم", "Hematology", "خوێنناسی", false, 40, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("42a4acbc-a413-583b-8c2d-6e674e30ace8"), null, null, "VIRO", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), false, "علم الفيروسات", "Virology", "ڤایرۆسناسی", true, 90, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("501316f0-de27-3c3d-986b-78719a339cca"), null, null, "MYCO", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), false, "علم الفطريات", "Mycology", "کەڕووناسی", true, 100, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("56552e11-5597-3830-90e4-053a831c612b"), null, null, "MICR", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), false, "الأحياء المجهرية", "Microbiology", "مایکرۆبایۆلۆجی", true, 70, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("73a7cf78-18c0-223c-9560-866d4bced480"), null, null, "CYTO", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), false, "علم الخلايا", "Cytology", "خانەناسی", true, 160, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), null, null, "CHEM", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), true, "الكيمياء السريرية", "Clinical Chemistry", "بایۆکیمیا", false, 10, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("80eefabd-d525-ad3a-b3e9-aab8a4350e3f"), null, null, "HIST", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), false, "علم الأنسجة المرضية", "Histopathology", "نەخۆشیناسی شانە", true, 150, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("816273ed-bc2e-9f35-98a7-caacfc453074"), null, null, "SERO", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), false, "الأمصال", "Serology", "سیرۆلۆجی", true, 60, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("8ceddd98-132d-f739-a471-d11788907e97"), null, null, "BACT", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), false, "علم البكتيريا", "Bacteriology", "بەکتریاناسی", true, 80, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("9e096034-887d-4130-a128-675b3940d737"), null, null, "HORM", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), true, "الهرمونات والغدد الصماء", "Hormones / Endocrinology", "هۆرمۆنەکان", false, 20, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("ad939cdc-f4d9-5634-8f7f-49c5ab756f45"), null, null, "URIN", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), false, "تحليل البول", "Urinalysis", "پشکنینی میز", true, 110, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("b1da8c99-7728-ad32-81a4-00e82bb310e9"), null, null, "TOXI", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), false, "علم السموم", "Toxicology", "ژەهرناسی", true, 170, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("c229b13c-513b-cd33-b718-56ed660db5cb"), null, null, "ANDR", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), false, "أمراض الذكورة", "Andrology", "پیاوناسی", true, 190, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("c42d4a5e-e9f5-1f3a-b3be-a40d13643ff1"), null, null, "MOLE", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), false, "التشخيص الجزيئي", "Molecular Diagnostics", "دەستنیشانکردنی گەردیلەیی", true, 130, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("fca51e1c-1657-e633-a9e0-a212c07f9c43"), null, null, "IMMU", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), false, "علم المناعة", "Immunology", "بەرگریناسی", true, 50, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) }
                });

            // Seeds nine roles with fixed Ids: owner, admin, auditor, accountant, cashier,
            // reviewer, technician, collector and receptionist. The grants below refer to these
            // Ids, so this insert must run before them.
            migrationBuilder.InsertData(
                table: "roles",
                columns: new[] { "Id", "Code", "CreatedAt", "NameAr", "NameEn", "NameKu", "UpdatedAt" },
                columnTypes: new[] { "uuid", "character varying(40)", "timestamp with time zone", "character varying(120)", "character varying(120)", "character varying(120)", "timestamp with time zone" },
                values: new object[,]
                {
                    { new Guid("0ffcfee7-531a-a133-9a4a-60e5050abf8d"), "technician", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), "فني مختبر", "Technician", "تەکنیکار", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("25f91fc9-bba4-b53d-933d-058760c52552"), "auditor", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), "المدقق", "Auditor", "وردبین", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("2cb40c23-5515-d830-8d5a-7a0e30f91849"), "accountant", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), "المحاسب", "Accountant", "ژمێریار", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("2f02995d-5144-e93b-b545-4fea4181c37b"), "owner", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), "المالك (المدير التنفيذي)", "Owner (CEO)", "خاوەن (CEO)", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("31e4689f-d7de-b035-8ffc-2f57861b1276"), "reviewer", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), "المراجع المخوّل", "Authorized reviewer", "پێداچووەری دەسەڵاتدار", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("63f8d94b-88a0-223a-8620-f0640111b572"), "collector", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), "سحب العينات", "Sample collector", "وەرگری نموونە", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("919b3ede-6598-1e39-b6ab-55d9d4ca7a08"), "cashier", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), "أمين الصندوق", "Cashier", "قاسە", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("dd2c63eb-eb5b-de39-8d78-e5dbbd103a4a"), "receptionist", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), "الاستقبال", "Receptionist", "پێشوازی", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("e55d7525-e6af-d432-a18a-1b44247d0ac2"), "admin", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), "مدير النظام", "Administrator", "بەڕێوەبەری سیستەم", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) }
                });

            // Seeds 24 permission codes: five under system, seven under finance, ten under
            // clinical and two under stock. The grants below reuse these codes as text.
            migrationBuilder.InsertData(
                table: "permissions",
                columns: new[] { "Code", "Area" },
                columnTypes: new[] { "character varying(60)", "character varying(20)" },
                values: new object[,]
                {
                    { "audit.read", "system" },
                    { "backup.manage", "system" },
                    { "cash.manage", "finance" },
                    { "critical.notify", "clinical" },
                    { "departments.manage", "system" },
                    { "discounts.approve", "finance" },
                    { "expenses.write", "finance" },
                    { "finance.reports", "finance" },
                    { "inventory.manage", "stock" },
                    { "invoices.write", "finance" },
                    { "orders.write", "clinical" },
                    { "patients.read", "clinical" },
                    { "patients.write", "clinical" },
                    { "payments.write", "finance" },
                    { "qc.manage", "stock" },
                    { "refunds.write", "finance" },
                    { "reports.print", "clinical" },
                    { "results.amend", "clinical" },
                    { "results.enter", "clinical" },
                    { "results.release", "clinical" },
                    { "results.review", "clinical" },
                    { "settings.manage", "system" },
                    { "specimens.write", "clinical" },
                    { "users.manage", "system" }
                });

            // Grants 53 pairs that refer to roles by the Ids seeded above. Owner (2f02995d…) holds
            // all 24 codes, and admin (e55d7525…) holds the five system ones. Auditor has
            // audit.read only; accountant has discounts, expenses and finance reports; cashier has
            // cash, invoices, payments and refunds. Reviewer has eight clinical and QC codes;
            // technician has patients.read, results.enter and specimens.write; collector has
            // patients.read and specimens.write; receptionist has orders and patients. Only owner
            // has inventory.manage.
            migrationBuilder.InsertData(
                table: "role_permissions",
                columns: new[] { "PermissionCode", "RoleId" },
                columnTypes: new[] { "text", "uuid" },
                values: new object[,]
                {
                    { "audit.read", new Guid("25f91fc9-bba4-b53d-933d-058760c52552") },
                    { "audit.read", new Guid("2f02995d-5144-e93b-b545-4fea4181c37b") },
                    { "audit.read", new Guid("e55d7525-e6af-d432-a18a-1b44247d0ac2") },
                    { "backup.manage", new Guid("2f02995d-5144-e93b-b545-4fea4181c37b") },
                    { "backup.manage", new Guid("e55d7525-e6af-d432-a18a-1b44247d0ac2") },
                    { "cash.manage", new Guid("2f02995d-5144-e93b-b545-4fea4181c37b") },
                    { "cash.manage", new Guid("919b3ede-6598-1e39-b6ab-55d9d4ca7a08") },
                    { "critical.notify", new Guid("2f02995d-5144-e93b-b545-4fea4181c37b") },
                    { "critical.notify", new Guid("31e4689f-d7de-b035-8ffc-2f57861b1276") },
                    { "departments.manage", new Guid("2f02995d-5144-e93b-b545-4fea4181c37b") },
                    { "departments.manage", new Guid("e55d7525-e6af-d432-a18a-1b44247d0ac2") },
                    { "discounts.approve", new Guid("2cb40c23-5515-d830-8d5a-7a0e30f91849") },
                    { "discounts.approve", new Guid("2f02995d-5144-e93b-b545-4fea4181c37b") },
                    { "expenses.write", new Guid("2cb40c23-5515-d830-8d5a-7a0e30f91849") },
                    { "expenses.write", new Guid("2f02995d-5144-e93b-b545-4fea4181c37b") },
                    { "finance.reports", new Guid("2cb40c23-5515-d830-8d5a-7a0e30f91849") },
                    { "finance.reports", new Guid("2f02995d-5144-e93b-b545-4fea4181c37b") },
                    { "inventory.manage", new Guid("2f02995d-5144-e93b-b545-4fea4181c37b") },
                    { "invoices.write", new Guid("2f02995d-5144-e93b-b545-4fea4181c37b") },
                    { "invoices.write", new Guid("919b3ede-6598-1e39-b6ab-55d9d4ca7a08") },
                    { "orders.write", new Guid("2f02995d-5144-e93b-b545-4fea4181c37b") },
                    { "orders.write", new Guid("dd2c63eb-eb5b-de39-8d78-e5dbbd103a4a") },
                    { "patients.read", new Guid("0ffcfee7-531a-a133-9a4a-60e5050abf8d") },
                    { "patients.read", new Guid("2f02995d-5144-e93b-b545-4fea4181c37b") },
                    { "patients.read", new Guid("31e4689f-d7de-b035-8ffc-2f57861b1276") },
                    { "patients.read", new Guid("63f8d94b-88a0-223a-8620-f0640111b572") },
                    { "patients.read", new Guid("dd2c63eb-eb5b-de39-8d78-e5dbbd103a4a") },
                    { "patients.write", new Guid("2f02995d-5144-e93b-b545-4fea4181c37b") },
                    { "patients.write", new Guid("dd2c63eb-eb5b-de39-8d78-e5dbbd103a4a") },
                    { "payments.write", new Guid("2f02995d-5144-e93b-b545-4fea4181c37b") },
                    { "payments.write", new Guid("919b3ede-6598-1e39-b6ab-55d9d4ca7a08") },
                    { "qc.manage", new Guid("2f02995d-5144-e93b-b545-4fea4181c37b") },
                    { "qc.manage", new Guid("31e4689f-d7de-b035-8ffc-2f57861b1276") },
                    { "refunds.write", new Guid("2f02995d-5144-e93b-b545-4fea4181c37b") },
                    { "refunds.write", new Guid("919b3ede-6598-1e39-b6ab-55d9d4ca7a08") },
                    { "reports.print", new Guid("2f02995d-5144-e93b-b545-4fea4181c37b") },
                    { "reports.print", new Guid("31e4689f-d7de-b035-8ffc-2f57861b1276") },
                    { "results.amend", new Guid("2f02995d-5144-e93b-b545-4fea4181c37b") },
                    { "results.amend", new Guid("31e4689f-d7de-b035-8ffc-2f57861b1276") },
                    { "results.enter", new Guid("0ffcfee7-531a-a133-9a4a-60e5050abf8d") },
                    { "results.enter", new Guid("2f02995d-5144-e93b-b545-4fea4181c37b") },
                    { "results.enter", new Guid("31e4689f-d7de-b035-8ffc-2f57861b1276") },
                    { "results.release", new Guid("2f02995d-5144-e93b-b545-4fea4181c37b") },
                    { "results.release", new Guid("31e4689f-d7de-b035-8ffc-2f57861b1276") },
                    { "results.review", new Guid("2f02995d-5144-e93b-b545-4fea4181c37b") },
                    { "results.review", new Guid("31e4689f-d7de-b035-8ffc-2f57861b1276") },
                    { "settings.manage", new Guid("2f02995d-5144-e93b-b545-4fea4181c37b") },
                    { "settings.manage", new Guid("e55d7525-e6af-d432-a18a-1b44247d0ac2") },
                    { "specimens.write", new Guid("0ffcfee7-531a-a133-9a4a-60e5050abf8d") },
                    { "specimens.write", new Guid("2f02995d-5144-e93b-b545-4fea4181c37b") },
                    { "specimens.write", new Guid("63f8d94b-88a0-223a-8620-f0640111b572") },
                    { "users.manage", new Guid("2f02995d-5144-e93b-b545-4fea4181c37b") },
                    { "users.manage", new Guid("e55d7525-e6af-d432-a18a-1b44247d0ac2") }
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down starts with tables that nothing else references. The join table user_roles goes
            // first because it points at both users and roles.
            migrationBuilder.DropTable(
                name: "user_roles");

            // Dropping user_departments removes its foreign key to users before the users table is
            // dropped.
            migrationBuilder.DropTable(
                name: "user_departments");

            // Sessions depend on users and must be dropped before users.
            migrationBuilder.DropTable(
                name: "sessions");

            // Patients reference users through CreatedBy, so they must go before the users table.
            migrationBuilder.DropTable(
                name: "patients");

            // Audit rows reference users with Restrict. Dropping the table first removes that
            // constraint, so the later users drop can succeed.
            migrationBuilder.DropTable(
                name: "audit_events");

            // role_permissions points at roles and must be dropped before the roles table. Its
            // seeded grants disappear with it.
            migrationBuilder.DropTable(
                name: "role_permissions");

            // With every table that points at users already gone, users can now be dropped.
            migrationBuilder.DropTable(
                name: "users");

            // Roles can be dropped once user_roles and role_permissions are gone. The nine seeded
            // roles go with the table.
            migrationBuilder.DropTable(
                name: "roles");

            // referring_doctors has no relationships, so its place in the order does not matter.
            migrationBuilder.DropTable(
                name: "referring_doctors");

            // permissions has no foreign keys pointing at it, since role_permissions stores codes
            // without one, so it can be dropped here together with its seeded codes.
            migrationBuilder.DropTable(
                name: "permissions");

            // Dropping the settings table deletes any stored laboratory settings.
            migrationBuilder.DropTable(
                name: "laboratory_settings");

            // Stored images are deleted along with the table.
            migrationBuilder.DropTable(
                name: "laboratory_images");

            // The seeded departments go with the table. user_departments was dropped earlier.
            migrationBuilder.DropTable(
                name: "departments");

            // The sequence goes last, mirroring its creation first in Up, and any numbers already
            // drawn from it are lost.
            migrationBuilder.DropSequence(
                name: "patient_numbers");
        }
    }
}
