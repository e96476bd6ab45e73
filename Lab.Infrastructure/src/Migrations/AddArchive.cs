/*
 * Adds two nullable archive columns, ArchivedAt as timestamp with time zone and ArchivedBy as
 * uuid, to each of the users, tests, test_panels, patients and orders tables, and removes them
 * again in Down. Up creates all ten columns first. Only after that does it issue UpdateData calls,
 * which set both new columns to null for 10 test_panels rows and 73 tests rows, each picked by its
 * Guid Id. Those updates depend on the columns already existing. Down drops the same ten columns
 * and has no step that reverses the row updates, because dropping a column takes its values with
 * it. The DbContext attribute ties this migration to LabDbContext, and Entity Framework Core runs
 * Up or Down when the database moves forward past or back before this migration's id.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Lab.Infrastructure.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(LabDbContext))]
    [Migration("20261208160809_AddArchive")]
    public partial class AddArchive : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column has no default and allows null, so PostgreSQL can add it to a populated
            // users table without writing anything into existing rows. Every current row reads
            // NULL until something sets it. A timestamp with time zone column stores an absolute
            // instant normalized to UTC and keeps no offset. For example, 10:00 at +02:00 is
            // stored as 08:00 UTC and comes back with offset zero.
            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "ArchivedAt",
                table: "users",
                type: "timestamp with time zone",
                nullable: true);

            // The uuid column maps to Guid. This migration adds no constraint linking it to
            // ArchivedAt, so the database accepts a row with one of the pair set and the other
            // still null.
            migrationBuilder.AddColumn<Guid>(
                name: "ArchivedBy",
                table: "users",
                type: "uuid",
                nullable: true);

            // The tests columns must exist before the tests UpdateData calls further down. Moving
            // those calls above this line would make their UPDATE statements name a column that is
            // not there yet, and the migration would fail at that point.
            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "ArchivedAt",
                table: "tests",
                type: "timestamp with time zone",
                nullable: true);

            // This is the second tests column. Both tests columns appear in every tests update
            // below, so both must be added before the first of them runs.
            migrationBuilder.AddColumn<Guid>(
                name: "ArchivedBy",
                table: "tests",
                type: "uuid",
                nullable: true);

            // The ten test_panels updates below write into this column and the next one, so the
            // pair has to be in place before those statements run.
            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "ArchivedAt",
                table: "test_panels",
                type: "timestamp with time zone",
                nullable: true);

            // This completes the test_panels pair. Like its neighbours, it is nullable, so no
            // existing panel row needs a value at this step.
            migrationBuilder.AddColumn<Guid>(
                name: "ArchivedBy",
                table: "test_panels",
                type: "uuid",
                nullable: true);

            // The patients columns, like the users and orders columns, are only added. No
            // UpdateData call in Up touches patients rows, so they keep the NULL they get from the
            // column addition.
            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "ArchivedAt",
                table: "patients",
                type: "timestamp with time zone",
                nullable: true);

            // Patient rows get ArchivedBy as a nullable uuid. This migration creates no index or
            // foreign key over it.
            migrationBuilder.AddColumn<Guid>(
                name: "ArchivedBy",
                table: "patients",
                type: "uuid",
                nullable: true);

            // Orders is the last table to gain the timestamp column. It follows the same type and
            // nullability as the other four tables, so reads and writes of ArchivedAt behave the
            // same on all five.
            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "ArchivedAt",
                table: "orders",
                type: "timestamp with time zone",
                nullable: true);

            // Once this line has run, all ten archive columns exist. Every UpdateData call that
            // follows can therefore name ArchivedAt and ArchivedBy without depending on its
            // position within the table group.
            migrationBuilder.AddColumn<Guid>(
                name: "ArchivedBy",
                table: "orders",
                type: "uuid",
                nullable: true);

            // This becomes an UPDATE on test_panels that sets both columns to NULL where Id equals
            // the given Guid. The values array pairs with the columns array by position: index 0
            // goes to ArchivedAt and index 1 goes to ArchivedBy. A change to one array needs a
            // matching change at the same index in the other. The column was just added, so it
            // already reads NULL, and the statement leaves the stored data unchanged for this row.
            migrationBuilder.UpdateData(
                table: "test_panels",
                keyColumn: "Id",
                keyValue: new Guid("04883ea4-9c91-df3d-be5c-e0a459aa64c3"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            // The key match uses the whole Guid in the Id column. A row whose Id differs from this
            // value in any digit is not touched by this statement.
            migrationBuilder.UpdateData(
                table: "test_panels",
                keyColumn: "Id",
                keyValue: new Guid("0a40d85b-9b4c-a83e-a008-37438ae80960"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "test_panels",
                keyColumn: "Id",
                keyValue: new Guid("2af07fbd-b5eb-b23a-9c67-ac26656232cc"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            // Every test_panels call in this run carries the same two columns and the same pair of
            // nulls. Only the keyValue differs from one call to the next.
            migrationBuilder.UpdateData(
                table: "test_panels",
                keyColumn: "Id",
                keyValue: new Guid("2c714121-7712-f83b-93c0-820be4f92655"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "test_panels",
                keyColumn: "Id",
                keyValue: new Guid("43b5102a-2967-2932-928b-eedfece221ca"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "test_panels",
                keyColumn: "Id",
                keyValue: new Guid("57705f3d-c801-9b3f-abe5-67e2843800b7"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            // The test_panels keys are listed in ascending order of their text form. Each
            // statement updates a different row, so the order has no effect on the result. It only
            // makes a given key easier to find.
            migrationBuilder.UpdateData(
                table: "test_panels",
                keyColumn: "Id",
                keyValue: new Guid("8bb0ec7d-5c55-8e3f-8159-288eab4815c7"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "test_panels",
                keyColumn: "Id",
                keyValue: new Guid("c9174907-3f7c-9631-959e-4852e10e6816"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "test_panels",
                keyColumn: "Id",
                keyValue: new Guid("ecdb13be-5039-013a-8036-8f2e98739f47"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            // This is the last of the ten test_panels updates. After it, no further statement in
            // Up addresses test_panels.
            migrationBuilder.UpdateData(
                table: "test_panels",
                keyColumn: "Id",
                keyValue: new Guid("fd9c8d42-ad7d-c232-91ab-ed460a3d77a9"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            // The tests group starts here and runs to the end of Up with 73 calls. They follow the
            // same pattern as the panel updates: both columns are set to NULL on a row picked by
            // its Guid Id, and the keys again appear in ascending text order.
            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("009f0b69-4caf-543e-b705-91814bb3fbd2"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("00d3ac72-e778-d23d-8451-7a0260582f31"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("127ce25d-a03f-8b3f-bfb0-28c9c1bcafa8"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("16a77ed0-e291-d033-b21a-9bcbed5f14f0"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("18b8e4d0-fb0d-893b-9549-eba68d1b068e"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            // Because the new columns were created with no default, this statement and its
            // neighbours write the value the rows already hold. The row data after Up is therefore
            // the same with or without these calls.
            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("1ab9ab17-6d54-a834-a5db-4121c62fd427"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("1d5b1776-eb30-a537-9264-b5e6c257adc7"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("1faaab4e-6275-3f3b-97b7-48c8dcdefa1a"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("212eb0c3-723e-7a34-8f74-778bd0330230"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("23625d33-75f4-d53f-9d7e-738c0078adb5"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("28376abb-22f1-e432-af9e-0e2d79a404dd"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("29d386c4-8844-6a37-ab5a-41df6c464fa4"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("2c7d38b0-265c-6d3a-99a9-9545e873fb10"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("2d4a980b-1687-f33a-8d36-5eca78763d11"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("39c8ab1f-da78-c33d-ac96-372f1bc488a6"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            // This key shares its first four hex digits with the one just above it. They are still
            // distinct Ids, because the WHERE clause compares the full Guid and not a prefix.
            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("39ccc342-18be-ae3f-981d-ed102ebdf38f"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("3c9eb047-6e1f-883f-a1f1-31edc0899a67"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("40de42b4-955d-fd33-aa70-5023fc54d979"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("430e730d-ac57-d53e-bd5d-381e708a4064"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("453fed30-de8f-0c36-825e-ed3489e056c6"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("477080da-c77d-8d3d-b382-650601006531"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("50206c86-14c9-7a3a-a44c-5eed41c8f60c"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("515dcd3e-245c-b23c-8590-bbb7ed6a0134"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("54e95343-925e-f933-9090-4e18b0cef970"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("5e7ab3f6-eae7-bc3e-8973-78b87be78e24"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("61c4292a-5562-6434-8a1f-47c663e132fa"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            // No two tests calls repeat a key, so no row is updated twice within this migration.
            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("6a8477db-0f91-d234-8491-c1430fc4d4aa"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("76b09d49-4d83-da3d-8f7c-5449387dd01c"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("79d0efbd-fddf-6c37-b742-07c8d59ca8c5"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("7c7811b7-b7dc-6c31-bafe-010376961a92"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("7d35cc84-e9ac-ac39-92dc-6b943fff8ab5"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("843c6fab-1297-143c-9997-2f365f3ca770"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("8475ef35-2a8a-6632-bafd-f545d6eae416"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("89c0062a-a05e-0036-9f59-f977e0d20ecb"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("8dc7ebef-ce26-9c3c-9d45-e4eca1fc5a79"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("8e069633-263f-ff3b-ac9f-23da2b993cf2"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            // Entity Framework Core runs a migration's commands inside one transaction by default,
            // and PostgreSQL can roll back added columns. A failure at any update in this long run
            // therefore leaves none of this migration applied, column additions included.
            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("93fda40a-7743-cf32-9908-8cdb1f3fa517"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("9547b6c3-8b52-ca39-a398-0b2248a71a60"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("978c77e6-db1e-2239-a838-ea0df1cf462e"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("9847c32f-f3d8-873f-bc59-14cc5113fa0a"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("9a5781ff-b547-6d3b-b6b8-b3c18cd1661a"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("a5e67354-18e3-7e37-9629-d16eb91400d5"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("a65ad669-c528-de3d-8082-048b53a26945"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("a6cb3de0-60f5-7d37-a9e0-73462d0bbef1"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("a6eed1a1-60a7-c733-8907-b433c6d2614a"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("a7a282fb-68c0-b531-a848-bde96a1b8e0b"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("a7aacd95-4ac5-253b-87da-13e1f9243d9f"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("ab3d69a2-26ba-a631-99b5-c3eb660199b4"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            // This key and the one above it differ only after their first three hex digits. Each
            // still selects its own single row.
            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("ab3f53f0-2281-703f-b53c-dd5436022af6"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("abd2ac5b-8645-493f-ae38-c8348fa28263"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("affeba43-28df-f237-b63f-469881fff496"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("b3641bb6-1752-e331-bed1-9640337eff4f"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("b7aa1ba6-100a-d53a-9d17-77a0a61249ee"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("ba4da0b2-43ec-ff3f-8743-c188700ae57d"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("bb6ebbf2-2ad6-9f34-befd-325f7f7b3f94"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("be123898-4666-ca37-94ff-3da808e3da71"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("c64857c9-1753-893e-933f-5c9d6003d6c0"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("c781e51d-55f1-2037-a3de-c7d8c6d105ff"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("cd14ae6c-ef87-0d3b-91b8-5bd0e5a8b496"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("cf7fac5a-58ea-5b31-a3b5-64b8ed835b81"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("cff03938-9441-a535-a68d-009ca2035e03"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            // Adding another row to this group means adding one more call with the same columns
            // and values arrays and that row's Id. It belongs after the AddColumn calls for tests,
            // or the column names will not resolve.
            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("d1f69f94-8daf-3132-ba22-90b10bd72aad"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("d22809e4-da6d-fe33-ab65-c80f432b975e"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("d5694dc1-b5f8-f439-92da-85c3857ef223"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("da127d7b-6f1c-9839-b758-ee07193378b3"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("dae9097b-f186-093f-b75a-a198da04582d"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("dd2a9029-654d-1437-bac8-247db4f9b128"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("dd69ce01-b4bd-0236-ab9f-6506ef3c8ebf"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("e112b5a7-c397-2b3d-a01a-bd5baaf747ec"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("e97ed149-782c-0139-8c2c-05d0dc9c673c"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("edfd042e-ac89-a83e-8ba8-c238ee3dc5e7"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("ef5664e9-8a77-063d-abb6-1ec0e9d571d2"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });

            // This is the final tests update and the last statement of Up. Rows in users, patients
            // and orders are never updated here; they only gain the empty columns.
            migrationBuilder.UpdateData(
                table: "tests",
                keyColumn: "Id",
                keyValue: new Guid("f58842c2-0e03-e33f-a31a-e95566c6100f"),
                columns: new[] { "ArchivedAt", "ArchivedBy" },
                values: new object[] { null, null });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any archive times already stored in users. Running Up
            // again re-creates the column empty and cannot bring those values back.
            migrationBuilder.DropColumn(
                name: "ArchivedAt",
                table: "users");

            // Any uuid recorded in users.ArchivedBy is lost with this drop. No step in Down copies
            // it elsewhere before removal.
            migrationBuilder.DropColumn(
                name: "ArchivedBy",
                table: "users");

            // Dropping the tests column also removes the nulls that Up wrote for the 73 tests
            // rows. That is why Down has no UpdateData counterpart.
            migrationBuilder.DropColumn(
                name: "ArchivedAt",
                table: "tests");

            // This removes the second tests column. After this and the drop above, tests rows no
            // longer carry either archive value.
            migrationBuilder.DropColumn(
                name: "ArchivedBy",
                table: "tests");

            // The ten test_panels rows updated in Up lose those values here together with the
            // column, so no per-row undo is needed.
            migrationBuilder.DropColumn(
                name: "ArchivedAt",
                table: "test_panels");

            // This drop finishes the removal of the test_panels pair. The panel rows keep every
            // other column unchanged.
            migrationBuilder.DropColumn(
                name: "ArchivedBy",
                table: "test_panels");

            // Patients rows were never updated by Up, so dropping this column removes only values
            // written after the migration ran.
            migrationBuilder.DropColumn(
                name: "ArchivedAt",
                table: "patients");

            // This is the patients uuid column. Anything stored in it after Up is discarded here
            // in the same way.
            migrationBuilder.DropColumn(
                name: "ArchivedBy",
                table: "patients");

            // The drops follow the table order used in Up. This migration creates no index or
            // constraint over these columns, so the drops would give the same end state in any
            // order.
            migrationBuilder.DropColumn(
                name: "ArchivedAt",
                table: "orders");

            // This is the last drop. After it, the five tables have the same columns they had
            // before Up ran, but any archive data written in between is gone.
            migrationBuilder.DropColumn(
                name: "ArchivedBy",
                table: "orders");
        }
    }
}
