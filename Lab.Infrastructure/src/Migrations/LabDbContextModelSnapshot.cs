using System;
using System.Collections.Generic;
using Lab.Infrastructure;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Lab.Infrastructure.Migrations
{
    [DbContext(typeof(LabDbContext))]
    partial class LabDbContextModelSnapshot : ModelSnapshot
    {
        /// <summary>The current model, also the target model of the latest migration.</summary>
        internal static void Build(ModelBuilder modelBuilder) => new LabDbContextModelSnapshot().BuildModel(modelBuilder);

        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "10.0.15")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(modelBuilder);

            modelBuilder.HasSequence("patient_numbers");

            modelBuilder.Entity("Lab.Domain.Account", b =>
                {
                    b.Property<string>("Code")
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<string>("Category")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<string>("NameAr")
                        .IsRequired()
                        .HasMaxLength(120)
                        .HasColumnType("character varying(120)");

                    b.Property<string>("NameEn")
                        .IsRequired()
                        .HasMaxLength(120)
                        .HasColumnType("character varying(120)");

                    b.Property<string>("NameKu")
                        .IsRequired()
                        .HasMaxLength(120)
                        .HasColumnType("character varying(120)");

                    b.HasKey("Code");

                    b.ToTable("accounts", (string)null);

                    b.HasData(
                        new
                        {
                            Code = "1000",
                            Category = "asset",
                            NameAr = "الصندوق",
                            NameEn = "Cash box",
                            NameKu = "قاسە"
                        },
                        new
                        {
                            Code = "1010",
                            Category = "asset",
                            NameAr = "المصرف ومدفوعات أخرى",
                            NameEn = "Bank and other payments",
                            NameKu = "بانک و پارەدانی تر"
                        },
                        new
                        {
                            Code = "1100",
                            Category = "asset",
                            NameAr = "ذمم المرضى",
                            NameEn = "Patients owe (receivable)",
                            NameKu = "قەرزی نەخۆشەکان"
                        },
                        new
                        {
                            Code = "1200",
                            Category = "asset",
                            NameAr = "مخزون المختبر",
                            NameEn = "Laboratory stock",
                            NameKu = "کۆگای تاقیگە"
                        },
                        new
                        {
                            Code = "2000",
                            Category = "liability",
                            NameAr = "ذمم الموردين",
                            NameEn = "Owed to suppliers",
                            NameKu = "قەرزی دابینکەران"
                        },
                        new
                        {
                            Code = "4000",
                            Category = "revenue",
                            NameAr = "إيرادات التحاليل",
                            NameEn = "Test revenue",
                            NameKu = "داهاتی پشکنین"
                        },
                        new
                        {
                            Code = "4900",
                            Category = "contra_revenue",
                            NameAr = "الخصومات الممنوحة",
                            NameEn = "Discounts given",
                            NameKu = "داشکاندن"
                        },
                        new
                        {
                            Code = "5000",
                            Category = "expense",
                            NameAr = "المصروفات",
                            NameEn = "Expenses",
                            NameKu = "خەرجییەکان"
                        },
                        new
                        {
                            Code = "5100",
                            Category = "expense",
                            NameAr = "المستلزمات المستهلكة",
                            NameEn = "Supplies used",
                            NameKu = "کەرەستەی بەکارهاتوو"
                        },
                        new
                        {
                            Code = "5150",
                            Category = "expense",
                            NameAr = "المخزون المشطوب",
                            NameEn = "Stock written off",
                            NameKu = "کەرەستەی فڕێدراو"
                        },
                        new
                        {
                            Code = "5900",
                            Category = "expense",
                            NameAr = "زيادة ونقص الصندوق",
                            NameEn = "Cash over / short",
                            NameKu = "زیادە و کەمی قاسە"
                        });
                });

            modelBuilder.Entity("Lab.Domain.AuditEvent", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bigint");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<long>("Id"));

                    b.Property<string>("Action")
                        .IsRequired()
                        .HasMaxLength(80)
                        .HasColumnType("character varying(80)");

                    b.Property<Guid?>("ActorUserId")
                        .HasColumnType("uuid");

                    b.Property<string>("Changes")
                        .HasColumnType("jsonb");

                    b.Property<string>("Entity")
                        .IsRequired()
                        .HasMaxLength(80)
                        .HasColumnType("character varying(80)");

                    b.Property<string>("EntityId")
                        .HasMaxLength(80)
                        .HasColumnType("character varying(80)");

                    b.Property<DateTimeOffset>("OccurredAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Reason")
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.HasKey("Id");

                    b.HasIndex("ActorUserId");

                    b.HasIndex("OccurredAt");

                    b.ToTable("audit_events", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.BackupRecord", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bigint");

                    NpgsqlPropertyBuilderExtensions.UseIdentityAlwaysColumn(b.Property<long>("Id"));

                    b.Property<long>("Bytes")
                        .HasColumnType("bigint");

                    b.Property<DateOnly>("Day")
                        .HasColumnType("date");

                    b.Property<string>("FileName")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<DateTimeOffset?>("FinishedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("KeyId")
                        .HasMaxLength(16)
                        .HasColumnType("character(16)")
                        .IsFixedLength();

                    b.Property<string>("Kind")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<string>("Problem")
                        .HasMaxLength(60)
                        .HasColumnType("character varying(60)");

                    b.Property<DateTimeOffset?>("RemovedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<bool?>("RestoreTestOk")
                        .HasColumnType("boolean");

                    b.Property<string>("RestoreTestProblem")
                        .HasMaxLength(60)
                        .HasColumnType("character varying(60)");

                    b.Property<DateTimeOffset?>("RestoreTestedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("RestoreTestedBy")
                        .HasColumnType("uuid");

                    b.Property<string>("SecondCopy")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<string>("SecondProblem")
                        .HasMaxLength(60)
                        .HasColumnType("character varying(60)");

                    b.Property<string>("Sha256")
                        .HasMaxLength(64)
                        .HasColumnType("character(64)")
                        .IsFixedLength();

                    b.Property<DateTimeOffset>("StartedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("StartedBy")
                        .HasColumnType("uuid");

                    b.Property<string>("Status")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.HasKey("Id");

                    b.HasIndex("RestoreTestedBy");

                    b.HasIndex("StartedAt");

                    b.HasIndex("StartedBy");

                    b.ToTable("backup_records", null, t =>
                        {
                            t.HasCheckConstraint("ck_backup_records_kind", "\"Kind\" IN ('scheduled', 'manual')");

                            t.HasCheckConstraint("ck_backup_records_ok", "(\"Status\" = 'ok' AND \"FileName\" IS NOT NULL AND \"Sha256\" IS NOT NULL AND \"Bytes\" > 0 AND \"Problem\" IS NULL) OR (\"Status\" = 'failed' AND \"Problem\" IS NOT NULL)");

                            t.HasCheckConstraint("ck_backup_records_second", "\"SecondCopy\" IN ('none', 'copied', 'failed')");

                            t.HasCheckConstraint("ck_backup_records_status", "\"Status\" IN ('ok', 'failed')");
                        });
                });

            modelBuilder.Entity("Lab.Domain.BackupSettings", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<TimeOnly>("DailyAt")
                        .HasColumnType("time without time zone");

                    b.Property<int>("KeepDaily")
                        .HasColumnType("integer");

                    b.Property<int>("KeepMonthly")
                        .HasColumnType("integer");

                    b.Property<string>("KeyId")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("character(16)")
                        .IsFixedLength();

                    b.Property<byte[]>("PublicKey")
                        .IsRequired()
                        .HasColumnType("bytea");

                    b.Property<byte[]>("SealedPrivateKey")
                        .IsRequired()
                        .HasColumnType("bytea");

                    b.Property<string>("SecondFolder")
                        .HasMaxLength(260)
                        .HasColumnType("character varying(260)");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("UpdatedBy")
                        .HasColumnType("uuid");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.HasIndex("UpdatedBy");

                    b.ToTable("backup_settings", null, t =>
                        {
                            t.HasCheckConstraint("ck_backup_settings_keep", "\"KeepDaily\" >= 1 AND \"KeepMonthly\" >= 0");

                            t.HasCheckConstraint("ck_backup_settings_key", "octet_length(\"PublicKey\") > 0 AND octet_length(\"SealedPrivateKey\") > 0");
                        });
                });

            modelBuilder.Entity("Lab.Domain.CashMovement", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bigint");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<long>("Id"));

                    b.Property<decimal>("Amount")
                        .HasColumnType("numeric(18,2)");

                    b.Property<DateTimeOffset>("At")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("CashSessionId")
                        .HasColumnType("uuid");

                    b.Property<string>("Kind")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<Guid>("SourceId")
                        .HasColumnType("uuid");

                    b.HasKey("Id");

                    b.HasIndex("CashSessionId");

                    b.ToTable("cash_movements", null, t =>
                        {
                            t.HasCheckConstraint("ck_cash_movements_kind", "\"Kind\" IN ('payment','refund','expense','supplier')");
                        });
                });

            modelBuilder.Entity("Lab.Domain.CashSession", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<Guid>("CashierId")
                        .HasColumnType("uuid");

                    b.Property<string>("CloseNote")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<DateTimeOffset?>("ClosedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<decimal?>("Counted")
                        .HasColumnType("numeric(18,2)");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<decimal?>("Expected")
                        .HasColumnType("numeric(18,2)");

                    b.Property<DateTimeOffset>("OpenedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<decimal>("OpeningBalance")
                        .HasColumnType("numeric(18,2)");

                    b.Property<string>("Status")
                        .IsRequired()
                        .HasMaxLength(12)
                        .HasColumnType("character varying(12)");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.HasIndex("OpenedAt");

                    b.HasIndex(new[] { "CashierId" }, "IX_cash_sessions_one_open")
                        .IsUnique()
                        .HasFilter("\"Status\" = 'open'");

                    b.ToTable("cash_sessions", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.CriticalCall", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Method")
                        .IsRequired()
                        .HasMaxLength(12)
                        .HasColumnType("character varying(12)");

                    b.Property<string>("Note")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<string>("Person")
                        .IsRequired()
                        .HasMaxLength(120)
                        .HasColumnType("character varying(120)");

                    b.Property<bool>("ReadBack")
                        .HasColumnType("boolean");

                    b.Property<DateTimeOffset>("RecordedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("RecordedBy")
                        .HasColumnType("uuid");

                    b.Property<Guid>("ResultVersionId")
                        .HasColumnType("uuid");

                    b.Property<int>("Revision")
                        .HasColumnType("integer");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.HasIndex("RecordedBy");

                    b.HasIndex("ResultVersionId");

                    b.ToTable("critical_calls", null, t =>
                        {
                            t.HasCheckConstraint("ck_critical_calls_method", "\"Method\" IN ('phone','in_person','other')");

                            t.HasCheckConstraint("ck_critical_calls_read_back", "\"ReadBack\"");
                        });
                });

            modelBuilder.Entity("Lab.Domain.Department", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset?>("ApprovedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("ApprovedBy")
                        .HasMaxLength(120)
                        .HasColumnType("character varying(120)");

                    b.Property<string>("Code")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("character varying(16)");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<bool>("IsActive")
                        .HasColumnType("boolean");

                    b.Property<string>("NameAr")
                        .IsRequired()
                        .HasMaxLength(120)
                        .HasColumnType("character varying(120)");

                    b.Property<string>("NameEn")
                        .IsRequired()
                        .HasMaxLength(120)
                        .HasColumnType("character varying(120)");

                    b.Property<string>("NameKu")
                        .IsRequired()
                        .HasMaxLength(120)
                        .HasColumnType("character varying(120)");

                    b.Property<bool>("RequiresSpecialistApproval")
                        .HasColumnType("boolean");

                    b.Property<int>("SortOrder")
                        .HasColumnType("integer");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.HasIndex("Code")
                        .IsUnique();

                    b.ToTable("departments", (string)null);

                    b.HasData(
                        new
                        {
                            Id = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            Code = "CHEM",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            IsActive = true,
                            NameAr = "الكيمياء السريرية",
                            NameEn = "Clinical Chemistry",
                            NameKu = "بایۆکیمیا",
                            RequiresSpecialistApproval = false,
                            SortOrder = 10,
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("9e096034-887d-4130-a128-675b3940d737"),
                            Code = "HORM",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            IsActive = true,
                            NameAr = "الهرمونات والغدد الصماء",
                            NameEn = "Hormones / Endocrinology",
                            NameKu = "هۆرمۆنەکان",
                            RequiresSpecialistApproval = false,
                            SortOrder = 20,
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("0a06c485-b880-d53a-b130-4ae1a97b258d"),
                            Code = "PARA",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            IsActive = true,
                            NameAr = "علم الطفيليات",
                            NameEn = "Parasitology",
                            NameKu = "مشەخۆرناسی",
                            RequiresSpecialistApproval = false,
                            SortOrder = 30,
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("3d6bb930-1302-cf3c-8fef-2d8a506a40ab"),
                            Code = "HEMA",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            IsActive = true,
                            NameAr = "أمراض الدم",
                            NameEn = "Hematology",
                            NameKu = "خوێنناسی",
                            RequiresSpecialistApproval = false,
                            SortOrder = 40,
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("fca51e1c-1657-e633-a9e0-a212c07f9c43"),
                            Code = "IMMU",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            IsActive = false,
                            NameAr = "علم المناعة",
                            NameEn = "Immunology",
                            NameKu = "بەرگریناسی",
                            RequiresSpecialistApproval = true,
                            SortOrder = 50,
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("816273ed-bc2e-9f35-98a7-caacfc453074"),
                            Code = "SERO",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            IsActive = false,
                            NameAr = "الأمصال",
                            NameEn = "Serology",
                            NameKu = "سیرۆلۆجی",
                            RequiresSpecialistApproval = true,
                            SortOrder = 60,
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("56552e11-5597-3830-90e4-053a831c612b"),
                            Code = "MICR",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            IsActive = false,
                            NameAr = "الأحياء المجهرية",
                            NameEn = "Microbiology",
                            NameKu = "مایکرۆبایۆلۆجی",
                            RequiresSpecialistApproval = true,
                            SortOrder = 70,
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("8ceddd98-132d-f739-a471-d11788907e97"),
                            Code = "BACT",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            IsActive = false,
                            NameAr = "علم البكتيريا",
                            NameEn = "Bacteriology",
                            NameKu = "بەکتریاناسی",
                            RequiresSpecialistApproval = true,
                            SortOrder = 80,
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("42a4acbc-a413-583b-8c2d-6e674e30ace8"),
                            Code = "VIRO",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            IsActive = false,
                            NameAr = "علم الفيروسات",
                            NameEn = "Virology",
                            NameKu = "ڤایرۆسناسی",
                            RequiresSpecialistApproval = true,
                            SortOrder = 90,
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("501316f0-de27-3c3d-986b-78719a339cca"),
                            Code = "MYCO",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            IsActive = false,
                            NameAr = "علم الفطريات",
                            NameEn = "Mycology",
                            NameKu = "کەڕووناسی",
                            RequiresSpecialistApproval = true,
                            SortOrder = 100,
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("ad939cdc-f4d9-5634-8f7f-49c5ab756f45"),
                            Code = "URIN",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            IsActive = false,
                            NameAr = "تحليل البول",
                            NameEn = "Urinalysis",
                            NameKu = "پشکنینی میز",
                            RequiresSpecialistApproval = true,
                            SortOrder = 110,
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("060a36e1-fb85-9b34-877a-2d5f5cc4c675"),
                            Code = "COAG",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            IsActive = false,
                            NameAr = "تخثر الدم",
                            NameEn = "Coagulation",
                            NameKu = "مەیینی خوێن",
                            RequiresSpecialistApproval = true,
                            SortOrder = 120,
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("c42d4a5e-e9f5-1f3a-b3be-a40d13643ff1"),
                            Code = "MOLE",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            IsActive = false,
                            NameAr = "التشخيص الجزيئي",
                            NameEn = "Molecular Diagnostics",
                            NameKu = "دەستنیشانکردنی گەردیلەیی",
                            RequiresSpecialistApproval = true,
                            SortOrder = 130,
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("38271735-6225-5533-8820-ac837d8d3bf0"),
                            Code = "GENE",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            IsActive = false,
                            NameAr = "علم الوراثة",
                            NameEn = "Genetics",
                            NameKu = "بۆماوەناسی",
                            RequiresSpecialistApproval = true,
                            SortOrder = 140,
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("80eefabd-d525-ad3a-b3e9-aab8a4350e3f"),
                            Code = "HIST",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            IsActive = false,
                            NameAr = "علم الأنسجة المرضية",
                            NameEn = "Histopathology",
                            NameKu = "نەخۆشیناسی شانە",
                            RequiresSpecialistApproval = true,
                            SortOrder = 150,
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("73a7cf78-18c0-223c-9560-866d4bced480"),
                            Code = "CYTO",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            IsActive = false,
                            NameAr = "علم الخلايا",
                            NameEn = "Cytology",
                            NameKu = "خانەناسی",
                            RequiresSpecialistApproval = true,
                            SortOrder = 160,
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("b1da8c99-7728-ad32-81a4-00e82bb310e9"),
                            Code = "TOXI",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            IsActive = false,
                            NameAr = "علم السموم",
                            NameEn = "Toxicology",
                            NameKu = "ژەهرناسی",
                            RequiresSpecialistApproval = true,
                            SortOrder = 170,
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("05ba7d68-a542-cb36-920e-064baad91935"),
                            Code = "BBNK",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            IsActive = false,
                            NameAr = "بنك الدم",
                            NameEn = "Blood Bank",
                            NameKu = "بانکی خوێن",
                            RequiresSpecialistApproval = true,
                            SortOrder = 180,
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("c229b13c-513b-cd33-b718-56ed660db5cb"),
                            Code = "ANDR",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            IsActive = false,
                            NameAr = "أمراض الذكورة",
                            NameEn = "Andrology",
                            NameKu = "پیاوناسی",
                            RequiresSpecialistApproval = true,
                            SortOrder = 190,
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("1eec24b8-a8b1-5d35-bf6b-2126120c42c4"),
                            Code = "BFLD",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            IsActive = false,
                            NameAr = "تحليل سوائل الجسم",
                            NameEn = "Body Fluid Analysis",
                            NameKu = "شلەکانی جەستە",
                            RequiresSpecialistApproval = true,
                            SortOrder = 200,
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        });
                });

            modelBuilder.Entity("Lab.Domain.DiscountRequest", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<decimal>("Amount")
                        .HasColumnType("numeric(18,2)");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTimeOffset?>("DecidedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("DecidedBy")
                        .HasColumnType("uuid");

                    b.Property<string>("DecisionNote")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<Guid>("InvoiceId")
                        .HasColumnType("uuid");

                    b.Property<string>("Reason")
                        .IsRequired()
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<Guid>("RequestedBy")
                        .HasColumnType("uuid");

                    b.Property<string>("Status")
                        .IsRequired()
                        .HasMaxLength(12)
                        .HasColumnType("character varying(12)");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.HasIndex("DecidedBy");

                    b.HasIndex("InvoiceId");

                    b.HasIndex("RequestedBy");

                    b.HasIndex(new[] { "InvoiceId" }, "IX_discount_requests_one_pending")
                        .IsUnique()
                        .HasFilter("\"Status\" = 'pending'");

                    b.ToTable("discount_requests", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.Expense", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<decimal>("Amount")
                        .HasColumnType("numeric(18,2)");

                    b.Property<Guid?>("CashSessionId")
                        .HasColumnType("uuid");

                    b.Property<Guid>("CategoryId")
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateOnly>("Day")
                        .HasColumnType("date");

                    b.Property<string>("ExpenseNo")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<string>("Note")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<Guid>("RecordedBy")
                        .HasColumnType("uuid");

                    b.Property<string>("Source")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.HasIndex("CashSessionId");

                    b.HasIndex("CategoryId");

                    b.HasIndex("Day");

                    b.HasIndex("ExpenseNo")
                        .IsUnique();

                    b.HasIndex("RecordedBy");

                    b.ToTable("expenses", null, t =>
                        {
                            t.HasCheckConstraint("ck_expenses_source", "\"Source\" IN ('cash','bank')");
                        });
                });

            modelBuilder.Entity("Lab.Domain.ExpenseCategory", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<bool>("IsActive")
                        .HasColumnType("boolean");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.ToTable("expense_categories", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.FinanceDayCounter", b =>
                {
                    b.Property<string>("Kind")
                        .HasMaxLength(2)
                        .HasColumnType("character varying(2)");

                    b.Property<DateOnly>("Day")
                        .HasColumnType("date");

                    b.Property<int>("Last")
                        .HasColumnType("integer");

                    b.HasKey("Kind", "Day");

                    b.ToTable("finance_day_counters", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.FinancePeriodLock", b =>
                {
                    b.Property<DateOnly>("Month")
                        .HasColumnType("date");

                    b.Property<DateTimeOffset>("LockedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("LockedBy")
                        .HasColumnType("uuid");

                    b.HasKey("Month");

                    b.HasIndex("LockedBy");

                    b.ToTable("finance_period_locks", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.GoodsReceipt", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateOnly>("Day")
                        .HasColumnType("date");

                    b.Property<Guid>("PurchaseOrderId")
                        .HasColumnType("uuid");

                    b.Property<string>("ReceiptNo")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<Guid>("ReceivedBy")
                        .HasColumnType("uuid");

                    b.Property<Guid>("SupplierId")
                        .HasColumnType("uuid");

                    b.Property<string>("SupplierInvoiceNo")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<decimal>("Total")
                        .HasColumnType("numeric(18,2)");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.HasIndex("PurchaseOrderId");

                    b.HasIndex("ReceiptNo")
                        .IsUnique();

                    b.HasIndex("ReceivedBy");

                    b.HasIndex("SupplierId");

                    b.ToTable("goods_receipts", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.GoodsReceiptLine", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<decimal>("Cost")
                        .HasColumnType("numeric(18,2)");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("GoodsReceiptId")
                        .HasColumnType("uuid");

                    b.Property<Guid>("ItemId")
                        .HasColumnType("uuid");

                    b.Property<Guid>("LotId")
                        .HasColumnType("uuid");

                    b.Property<Guid>("PurchaseOrderLineId")
                        .HasColumnType("uuid");

                    b.Property<decimal>("Quantity")
                        .HasColumnType("numeric(18,3)");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.HasIndex("GoodsReceiptId");

                    b.HasIndex("ItemId");

                    b.HasIndex("LotId");

                    b.HasIndex("PurchaseOrderLineId");

                    b.ToTable("goods_receipt_lines", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.IdempotentRequest", b =>
                {
                    b.Property<string>("Key")
                        .HasMaxLength(80)
                        .HasColumnType("character varying(80)");

                    b.Property<string>("BodyHash")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character(64)")
                        .IsFixedLength();

                    b.Property<DateTimeOffset?>("CompletedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("ContentType")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Method")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<string>("Path")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<byte[]>("Response")
                        .HasColumnType("bytea");

                    b.Property<int?>("Status")
                        .HasColumnType("integer");

                    b.Property<Guid>("UserId")
                        .HasColumnType("uuid");

                    b.HasKey("Key");

                    b.HasIndex("CreatedAt");

                    b.HasIndex("UserId");

                    b.ToTable("idempotent_requests", null, t =>
                        {
                            t.HasCheckConstraint("ck_idempotent_requests_done", "(\"CompletedAt\" IS NULL) = (\"Status\" IS NULL)");
                        });
                });

            modelBuilder.Entity("Lab.Domain.Instrument", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<string>("Code")
                        .IsRequired()
                        .HasMaxLength(30)
                        .HasColumnType("character varying(30)");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("DepartmentId")
                        .HasColumnType("uuid");

                    b.Property<bool>("IsActive")
                        .HasColumnType("boolean");

                    b.Property<string>("Kind")
                        .IsRequired()
                        .HasMaxLength(12)
                        .HasColumnType("character varying(12)");

                    b.Property<string>("Model")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(150)
                        .HasColumnType("character varying(150)");

                    b.Property<string>("SerialNo")
                        .HasMaxLength(60)
                        .HasColumnType("character varying(60)");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.HasIndex("Code")
                        .IsUnique();

                    b.HasIndex("DepartmentId");

                    b.ToTable("instruments", null, t =>
                        {
                            t.HasCheckConstraint("ck_instruments_kind", "\"Kind\" IN ('analyzer','simulator')");
                        });
                });

            modelBuilder.Entity("Lab.Domain.InstrumentMessage", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bigint");

                    NpgsqlPropertyBuilderExtensions.UseIdentityAlwaysColumn(b.Property<long>("Id"));

                    b.Property<Guid>("InstrumentId")
                        .HasColumnType("uuid");

                    b.Property<string>("MessageId")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)");

                    b.Property<Guid?>("OrderItemId")
                        .HasColumnType("uuid");

                    b.Property<string>("Problem")
                        .HasMaxLength(40)
                        .HasColumnType("character varying(40)");

                    b.Property<string>("Raw")
                        .IsRequired()
                        .HasMaxLength(4000)
                        .HasColumnType("character varying(4000)");

                    b.Property<DateTimeOffset>("ReceivedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("ReceivedBy")
                        .HasColumnType("uuid");

                    b.Property<string>("SpecimenNo")
                        .HasMaxLength(30)
                        .HasColumnType("character varying(30)");

                    b.Property<string>("Status")
                        .IsRequired()
                        .HasMaxLength(12)
                        .HasColumnType("character varying(12)");

                    b.Property<string>("TestCode")
                        .HasMaxLength(30)
                        .HasColumnType("character varying(30)");

                    b.Property<string>("ValueText")
                        .HasMaxLength(60)
                        .HasColumnType("character varying(60)");

                    b.HasKey("Id");

                    b.HasIndex("OrderItemId");

                    b.HasIndex("ReceivedBy");

                    b.HasIndex("InstrumentId", "MessageId")
                        .IsUnique();

                    b.HasIndex("Status", "ReceivedAt");

                    b.ToTable("instrument_messages", null, t =>
                        {
                            t.HasCheckConstraint("ck_instrument_messages_match", "(\"Status\" = 'matched' AND \"OrderItemId\" IS NOT NULL AND \"Problem\" IS NULL) OR (\"Status\" = 'quarantined' AND \"OrderItemId\" IS NULL AND \"Problem\" IS NOT NULL)");

                            t.HasCheckConstraint("ck_instrument_messages_status", "\"Status\" IN ('matched','quarantined')");
                        });
                });

            modelBuilder.Entity("Lab.Domain.Interpretation", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<bool>("Active")
                        .HasColumnType("boolean");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("CreatedBy")
                        .HasColumnType("uuid");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.PrimitiveCollection<List<Guid>>("TestIds")
                        .IsRequired()
                        .HasColumnType("uuid[]");

                    b.Property<string>("TextAr")
                        .IsRequired()
                        .HasMaxLength(4000)
                        .HasColumnType("character varying(4000)");

                    b.Property<string>("TextEn")
                        .IsRequired()
                        .HasMaxLength(4000)
                        .HasColumnType("character varying(4000)");

                    b.Property<string>("TextKu")
                        .IsRequired()
                        .HasMaxLength(4000)
                        .HasColumnType("character varying(4000)");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("UpdatedBy")
                        .HasColumnType("uuid");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.HasIndex("CreatedBy");

                    b.HasIndex("Name");

                    b.HasIndex("UpdatedBy");

                    b.ToTable("interpretations", null, t =>
                        {
                            t.HasCheckConstraint("ck_interpretations_text", "length(\"TextKu\") + length(\"TextAr\") + length(\"TextEn\") > 0");
                        });
                });

            modelBuilder.Entity("Lab.Domain.InventoryItem", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<string>("Code")
                        .IsRequired()
                        .HasMaxLength(30)
                        .HasColumnType("character varying(30)");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("DepartmentId")
                        .HasColumnType("uuid");

                    b.Property<bool>("IsActive")
                        .HasColumnType("boolean");

                    b.Property<string>("Kind")
                        .IsRequired()
                        .HasMaxLength(12)
                        .HasColumnType("character varying(12)");

                    b.Property<decimal>("MinQuantity")
                        .HasColumnType("numeric(18,3)");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(150)
                        .HasColumnType("character varying(150)");

                    b.Property<bool>("TracksExpiry")
                        .HasColumnType("boolean");

                    b.Property<string>("Unit")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.HasIndex("Code")
                        .IsUnique();

                    b.HasIndex("DepartmentId");

                    b.ToTable("inventory_items", null, t =>
                        {
                            t.HasCheckConstraint("ck_inventory_items_kind", "\"Kind\" IN ('reagent','consumable','other')");
                        });
                });

            modelBuilder.Entity("Lab.Domain.InventoryLot", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<decimal>("Cost")
                        .HasColumnType("numeric(18,2)");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateOnly?>("ExpiryDate")
                        .HasColumnType("date");

                    b.Property<Guid>("ItemId")
                        .HasColumnType("uuid");

                    b.Property<string>("LotNo")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<decimal>("ReceivedQuantity")
                        .HasColumnType("numeric(18,3)");

                    b.Property<string>("RejectReason")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<DateTimeOffset?>("RejectedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("RejectedBy")
                        .HasColumnType("uuid");

                    b.Property<decimal>("Remaining")
                        .HasColumnType("numeric(18,3)");

                    b.Property<decimal>("RemainingValue")
                        .HasColumnType("numeric(18,2)");

                    b.Property<string>("Status")
                        .IsRequired()
                        .HasMaxLength(12)
                        .HasColumnType("character varying(12)");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.HasIndex("RejectedBy");

                    b.HasIndex("ItemId", "Status");

                    b.ToTable("inventory_lots", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.Invoice", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<decimal>("Discount")
                        .HasColumnType("numeric(18,2)");

                    b.Property<decimal>("Gross")
                        .HasColumnType("numeric(18,2)");

                    b.Property<string>("InvoiceNo")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<Guid>("OrderId")
                        .HasColumnType("uuid");

                    b.Property<decimal>("Paid")
                        .HasColumnType("numeric(18,2)");

                    b.Property<Guid>("PatientId")
                        .HasColumnType("uuid");

                    b.Property<decimal>("Refunded")
                        .HasColumnType("numeric(18,2)");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.HasIndex("InvoiceNo")
                        .IsUnique();

                    b.HasIndex("OrderId")
                        .IsUnique();

                    b.HasIndex("PatientId");

                    b.ToTable("invoices", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.InvoiceLine", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("DepartmentId")
                        .HasColumnType("uuid");

                    b.Property<Guid>("InvoiceId")
                        .HasColumnType("uuid");

                    b.Property<Guid>("OrderItemId")
                        .HasColumnType("uuid");

                    b.Property<decimal?>("Price")
                        .HasColumnType("numeric(18,2)");

                    b.Property<string>("Status")
                        .IsRequired()
                        .HasMaxLength(12)
                        .HasColumnType("character varying(12)");

                    b.Property<string>("TestCode")
                        .IsRequired()
                        .HasMaxLength(30)
                        .HasColumnType("character varying(30)");

                    b.Property<string>("TestName")
                        .IsRequired()
                        .HasMaxLength(150)
                        .HasColumnType("character varying(150)");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.HasIndex("DepartmentId");

                    b.HasIndex("InvoiceId");

                    b.HasIndex("OrderItemId")
                        .IsUnique();

                    b.ToTable("invoice_lines", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.JournalEntry", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bigint");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<long>("Id"));

                    b.Property<DateTimeOffset>("At")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("CreatedBy")
                        .HasColumnType("uuid");

                    b.Property<DateOnly>("Day")
                        .HasColumnType("date");

                    b.Property<string>("Kind")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<string>("Reference")
                        .IsRequired()
                        .HasMaxLength(40)
                        .HasColumnType("character varying(40)");

                    b.HasKey("Id");

                    b.HasIndex("CreatedBy");

                    b.HasIndex("Day");

                    b.HasIndex("Reference");

                    b.ToTable("journal_entries", null, t =>
                        {
                            t.HasCheckConstraint("ck_journal_entries_kind", "\"Kind\" IN ('charge','discount','payment','refund','expense','cash_difference','goods_receipt','stock_issue','stock_adjustment','supplier_payment')");
                        });
                });

            modelBuilder.Entity("Lab.Domain.JournalLine", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bigint");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<long>("Id"));

                    b.Property<string>("AccountCode")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<decimal>("Credit")
                        .HasColumnType("numeric(18,2)");

                    b.Property<decimal>("Debit")
                        .HasColumnType("numeric(18,2)");

                    b.Property<Guid?>("DepartmentId")
                        .HasColumnType("uuid");

                    b.Property<long>("EntryId")
                        .HasColumnType("bigint");

                    b.HasKey("Id");

                    b.HasIndex("AccountCode");

                    b.HasIndex("DepartmentId");

                    b.HasIndex("EntryId");

                    b.ToTable("journal_lines", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.LabResult", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("DepartmentId")
                        .HasColumnType("uuid");

                    b.Property<int>("LatestVersionNo")
                        .HasColumnType("integer");

                    b.Property<Guid>("OrderId")
                        .HasColumnType("uuid");

                    b.Property<Guid>("OrderItemId")
                        .HasColumnType("uuid");

                    b.Property<int?>("ReleasedVersionNo")
                        .HasColumnType("integer");

                    b.Property<string>("Status")
                        .IsRequired()
                        .HasMaxLength(12)
                        .HasColumnType("character varying(12)");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.HasIndex("OrderId");

                    b.HasIndex("OrderItemId")
                        .IsUnique();

                    b.HasIndex("DepartmentId", "Status");

                    b.ToTable("results", null, t =>
                        {
                            t.HasCheckConstraint("ck_results_status", "\"Status\" IN ('entered','returned','released')");

                            t.HasCheckConstraint("ck_results_versions", "\"LatestVersionNo\" >= 1 AND (\"ReleasedVersionNo\" IS NULL OR \"ReleasedVersionNo\" BETWEEN 1 AND \"LatestVersionNo\")");
                        });
                });

            modelBuilder.Entity("Lab.Domain.LaboratoryImage", b =>
                {
                    b.Property<string>("Kind")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<string>("ContentType")
                        .IsRequired()
                        .HasMaxLength(40)
                        .HasColumnType("character varying(40)");

                    b.Property<byte[]>("Data")
                        .IsRequired()
                        .HasColumnType("bytea");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.HasKey("Kind");

                    b.ToTable("laboratory_images", null, t =>
                        {
                            t.HasCheckConstraint("ck_laboratory_images_size", "octet_length(\"Data\") <= 1048576");
                        });
                });

            modelBuilder.Entity("Lab.Domain.LaboratorySettings", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<string>("Address")
                        .HasMaxLength(400)
                        .HasColumnType("character varying(400)");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Currency")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.Property<string>("DefaultLanguage")
                        .IsRequired()
                        .HasMaxLength(2)
                        .HasColumnType("character varying(2)");

                    b.Property<string>("Email")
                        .HasMaxLength(120)
                        .HasColumnType("character varying(120)");

                    b.Property<bool>("IsDemo")
                        .HasColumnType("boolean");

                    b.Property<Guid?>("LiveBy")
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset?>("LiveSince")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("NameAr")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("NameEn")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("Phone")
                        .HasMaxLength(60)
                        .HasColumnType("character varying(60)");

                    b.Property<bool>("SimpleMode")
                        .HasColumnType("boolean");

                    b.Property<Guid>("TenantId")
                        .HasColumnType("uuid");

                    b.Property<string>("TimeZone")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.ToTable("laboratory_settings", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.LicenseRecord", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<Guid>("ActivatedBy")
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Key")
                        .IsRequired()
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)");

                    b.Property<string>("Machine")
                        .IsRequired()
                        .HasMaxLength(19)
                        .HasColumnType("character varying(19)");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.HasIndex("ActivatedBy");

                    b.HasIndex("CreatedAt");

                    b.ToTable("license_records", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.MaintenanceEvent", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset>("At")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("By")
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateOnly>("Day")
                        .HasColumnType("date");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    b.Property<Guid>("InstrumentId")
                        .HasColumnType("uuid");

                    b.Property<string>("Kind")
                        .IsRequired()
                        .HasMaxLength(12)
                        .HasColumnType("character varying(12)");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.HasIndex("By");

                    b.HasIndex("InstrumentId", "At");

                    b.ToTable("maintenance_events", null, t =>
                        {
                            t.HasCheckConstraint("ck_maintenance_events_kind", "\"Kind\" IN ('maintenance','calibration','repair','other')");
                        });
                });

            modelBuilder.Entity("Lab.Domain.Order", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset?>("ArchivedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("ArchivedBy")
                        .HasColumnType("uuid");

                    b.Property<string>("CancelReason")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<DateTimeOffset?>("CancelledAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("CancelledBy")
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("CreatedBy")
                        .HasColumnType("uuid");

                    b.Property<Guid?>("DoctorId")
                        .HasColumnType("uuid");

                    b.Property<Guid>("IdempotencyKey")
                        .HasColumnType("uuid");

                    b.Property<string>("Notes")
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<string>("OrderNo")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<Guid>("PatientId")
                        .HasColumnType("uuid");

                    b.Property<string>("Priority")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<string>("RequestHash")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)");

                    b.Property<string>("Status")
                        .IsRequired()
                        .HasMaxLength(12)
                        .HasColumnType("character varying(12)");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.HasIndex("CancelledBy");

                    b.HasIndex("CreatedAt");

                    b.HasIndex("CreatedBy");

                    b.HasIndex("DoctorId");

                    b.HasIndex("IdempotencyKey")
                        .IsUnique();

                    b.HasIndex("OrderNo")
                        .IsUnique();

                    b.HasIndex("PatientId", "CreatedAt");

                    b.ToTable("orders", null, t =>
                        {
                            t.HasCheckConstraint("ck_orders_cancel_reason", "\"Status\" <> 'cancelled' OR \"CancelReason\" IS NOT NULL");

                            t.HasCheckConstraint("ck_orders_priority", "\"Priority\" IN ('routine','urgent')");

                            t.HasCheckConstraint("ck_orders_status", "\"Status\" IN ('active','cancelled')");
                        });
                });

            modelBuilder.Entity("Lab.Domain.OrderDayCounter", b =>
                {
                    b.Property<DateOnly>("Day")
                        .HasColumnType("date");

                    b.Property<int>("Last")
                        .HasColumnType("integer");

                    b.HasKey("Day");

                    b.ToTable("order_day_counters", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.OrderItem", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<string>("CancelReason")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<DateTimeOffset?>("CancelledAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("CancelledBy")
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("DepartmentId")
                        .HasColumnType("uuid");

                    b.Property<Guid>("OrderId")
                        .HasColumnType("uuid");

                    b.Property<Guid?>("PanelId")
                        .HasColumnType("uuid");

                    b.Property<string>("PanelName")
                        .HasMaxLength(150)
                        .HasColumnType("character varying(150)");

                    b.Property<decimal?>("Price")
                        .HasColumnType("numeric(18,2)");

                    b.Property<string>("Status")
                        .IsRequired()
                        .HasMaxLength(12)
                        .HasColumnType("character varying(12)");

                    b.Property<string>("TestCode")
                        .IsRequired()
                        .HasMaxLength(30)
                        .HasColumnType("character varying(30)");

                    b.Property<Guid>("TestId")
                        .HasColumnType("uuid");

                    b.Property<string>("TestName")
                        .IsRequired()
                        .HasMaxLength(150)
                        .HasColumnType("character varying(150)");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.HasIndex("CancelledBy");

                    b.HasIndex("DepartmentId");

                    b.HasIndex("PanelId");

                    b.HasIndex("TestId");

                    b.HasIndex("OrderId", "TestId")
                        .IsUnique()
                        .HasFilter("\"Status\" = 'ordered'");

                    b.ToTable("order_items", null, t =>
                        {
                            t.HasCheckConstraint("ck_order_items_cancel_reason", "\"Status\" <> 'cancelled' OR \"CancelReason\" IS NOT NULL");

                            t.HasCheckConstraint("ck_order_items_price", "\"Price\" IS NULL OR \"Price\" >= 0");

                            t.HasCheckConstraint("ck_order_items_status", "\"Status\" IN ('ordered','cancelled')");
                        });
                });

            modelBuilder.Entity("Lab.Domain.Patient", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<string>("Address")
                        .HasMaxLength(400)
                        .HasColumnType("character varying(400)");

                    b.Property<DateOnly?>("AgeRecordedOn")
                        .HasColumnType("date");

                    b.Property<string>("AgeUnit")
                        .HasMaxLength(1)
                        .HasColumnType("character varying(1)");

                    b.Property<int?>("AgeValue")
                        .HasColumnType("integer");

                    b.Property<DateTimeOffset?>("ArchivedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("ArchivedBy")
                        .HasColumnType("uuid");

                    b.Property<DateOnly?>("BirthDate")
                        .HasColumnType("date");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("CreatedBy")
                        .HasColumnType("uuid");

                    b.Property<string>("FullName")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("NameKey")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("Notes")
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    b.Property<string>("PatientNo")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<string>("Phone")
                        .HasMaxLength(60)
                        .HasColumnType("character varying(60)");

                    b.Property<string>("PhoneKey")
                        .HasMaxLength(60)
                        .HasColumnType("character varying(60)");

                    b.Property<string>("Sex")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.HasIndex("CreatedAt");

                    b.HasIndex("CreatedBy");

                    b.HasIndex("NameKey");

                    b.HasIndex("PatientNo")
                        .IsUnique();

                    b.HasIndex("PhoneKey");

                    b.ToTable("patients", null, t =>
                        {
                            t.HasCheckConstraint("ck_patients_birth_or_age", "(\"BirthDate\" IS NOT NULL AND \"AgeValue\" IS NULL AND \"AgeUnit\" IS NULL AND \"AgeRecordedOn\" IS NULL) OR (\"BirthDate\" IS NULL AND \"AgeValue\" IS NOT NULL AND \"AgeValue\" >= 0 AND \"AgeUnit\" IN ('y','m','d') AND \"AgeRecordedOn\" IS NOT NULL)");

                            t.HasCheckConstraint("ck_patients_sex", "\"Sex\" IN ('male','female','unknown')");
                        });
                });

            modelBuilder.Entity("Lab.Domain.Payment", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<decimal>("Amount")
                        .HasColumnType("numeric(18,2)");

                    b.Property<decimal>("BalanceAfter")
                        .HasColumnType("numeric(18,2)");

                    b.Property<Guid>("CashSessionId")
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("IdempotencyKey")
                        .HasColumnType("uuid");

                    b.Property<Guid>("InvoiceId")
                        .HasColumnType("uuid");

                    b.Property<string>("ReceiptNo")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<Guid>("ReceivedBy")
                        .HasColumnType("uuid");

                    b.Property<string>("RequestHash")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.HasIndex("CashSessionId");

                    b.HasIndex("IdempotencyKey")
                        .IsUnique();

                    b.HasIndex("InvoiceId");

                    b.HasIndex("ReceiptNo")
                        .IsUnique();

                    b.HasIndex("ReceivedBy");

                    b.ToTable("payments", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.Permission", b =>
                {
                    b.Property<string>("Code")
                        .HasMaxLength(60)
                        .HasColumnType("character varying(60)");

                    b.Property<string>("Area")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.HasKey("Code");

                    b.ToTable("permissions", (string)null);

                    b.HasData(
                        new
                        {
                            Code = "users.manage",
                            Area = "system"
                        },
                        new
                        {
                            Code = "settings.manage",
                            Area = "system"
                        },
                        new
                        {
                            Code = "departments.manage",
                            Area = "system"
                        },
                        new
                        {
                            Code = "backup.manage",
                            Area = "system"
                        },
                        new
                        {
                            Code = "audit.read",
                            Area = "system"
                        },
                        new
                        {
                            Code = "catalog.manage",
                            Area = "system"
                        },
                        new
                        {
                            Code = "instruments.manage",
                            Area = "system"
                        },
                        new
                        {
                            Code = "patients.read",
                            Area = "clinical"
                        },
                        new
                        {
                            Code = "patients.write",
                            Area = "clinical"
                        },
                        new
                        {
                            Code = "orders.write",
                            Area = "clinical"
                        },
                        new
                        {
                            Code = "specimens.write",
                            Area = "clinical"
                        },
                        new
                        {
                            Code = "tests.setup",
                            Area = "clinical"
                        },
                        new
                        {
                            Code = "results.enter",
                            Area = "clinical"
                        },
                        new
                        {
                            Code = "results.review",
                            Area = "clinical"
                        },
                        new
                        {
                            Code = "results.release",
                            Area = "clinical"
                        },
                        new
                        {
                            Code = "results.amend",
                            Area = "clinical"
                        },
                        new
                        {
                            Code = "critical.notify",
                            Area = "clinical"
                        },
                        new
                        {
                            Code = "reports.print",
                            Area = "clinical"
                        },
                        new
                        {
                            Code = "qc.run",
                            Area = "clinical"
                        },
                        new
                        {
                            Code = "qc.manage",
                            Area = "clinical"
                        },
                        new
                        {
                            Code = "invoices.write",
                            Area = "finance"
                        },
                        new
                        {
                            Code = "payments.write",
                            Area = "finance"
                        },
                        new
                        {
                            Code = "refunds.write",
                            Area = "finance"
                        },
                        new
                        {
                            Code = "discounts.approve",
                            Area = "finance"
                        },
                        new
                        {
                            Code = "refunds.approve",
                            Area = "finance"
                        },
                        new
                        {
                            Code = "cash.manage",
                            Area = "finance"
                        },
                        new
                        {
                            Code = "expenses.write",
                            Area = "finance"
                        },
                        new
                        {
                            Code = "finance.reports",
                            Area = "finance"
                        },
                        new
                        {
                            Code = "periods.close",
                            Area = "finance"
                        },
                        new
                        {
                            Code = "suppliers.pay",
                            Area = "finance"
                        },
                        new
                        {
                            Code = "inventory.manage",
                            Area = "stock"
                        });
                });

            modelBuilder.Entity("Lab.Domain.PurchaseOrder", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<string>("CancelReason")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<DateTimeOffset?>("CancelledAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("CancelledBy")
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("CreatedBy")
                        .HasColumnType("uuid");

                    b.Property<string>("Note")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<string>("OrderNo")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<string>("Status")
                        .IsRequired()
                        .HasMaxLength(12)
                        .HasColumnType("character varying(12)");

                    b.Property<Guid>("SupplierId")
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.HasIndex("CancelledBy");

                    b.HasIndex("CreatedBy");

                    b.HasIndex("OrderNo")
                        .IsUnique();

                    b.HasIndex("SupplierId");

                    b.ToTable("purchase_orders", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.PurchaseOrderLine", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("ItemId")
                        .HasColumnType("uuid");

                    b.Property<Guid>("PurchaseOrderId")
                        .HasColumnType("uuid");

                    b.Property<decimal>("Quantity")
                        .HasColumnType("numeric(18,3)");

                    b.Property<decimal>("Received")
                        .HasColumnType("numeric(18,3)");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.HasIndex("ItemId");

                    b.HasIndex("PurchaseOrderId", "ItemId")
                        .IsUnique();

                    b.ToTable("purchase_order_lines", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.QcControl", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<string>("ComponentCode")
                        .IsRequired()
                        .HasMaxLength(30)
                        .HasColumnType("character varying(30)");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("CreatedBy")
                        .HasColumnType("uuid");

                    b.Property<Guid>("DepartmentId")
                        .HasColumnType("uuid");

                    b.Property<DateOnly>("ExpiryDate")
                        .HasColumnType("date");

                    b.Property<decimal>("High")
                        .HasColumnType("numeric(18,6)");

                    b.Property<Guid?>("InstrumentId")
                        .HasColumnType("uuid");

                    b.Property<bool>("IsActive")
                        .HasColumnType("boolean");

                    b.Property<string>("Level")
                        .IsRequired()
                        .HasMaxLength(30)
                        .HasColumnType("character varying(30)");

                    b.Property<string>("LotNo")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<decimal>("Low")
                        .HasColumnType("numeric(18,6)");

                    b.Property<string>("Material")
                        .IsRequired()
                        .HasMaxLength(120)
                        .HasColumnType("character varying(120)");

                    b.Property<Guid>("TestId")
                        .HasColumnType("uuid");

                    b.Property<string>("Unit")
                        .HasMaxLength(30)
                        .HasColumnType("character varying(30)");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.HasIndex("CreatedBy");

                    b.HasIndex("DepartmentId");

                    b.HasIndex("InstrumentId");

                    b.HasIndex("TestId", "IsActive");

                    b.HasIndex("TestId", "ComponentCode", "Material", "Level", "LotNo")
                        .IsUnique();

                    b.ToTable("qc_controls", null, t =>
                        {
                            t.HasCheckConstraint("ck_qc_controls_range", "\"Low\" < \"High\"");
                        });
                });

            modelBuilder.Entity("Lab.Domain.QcRun", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bigint");

                    NpgsqlPropertyBuilderExtensions.UseIdentityAlwaysColumn(b.Property<long>("Id"));

                    b.Property<DateTimeOffset?>("ActionAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("ActionBy")
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset>("At")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("By")
                        .HasColumnType("uuid");

                    b.Property<Guid>("ControlId")
                        .HasColumnType("uuid");

                    b.Property<string>("CorrectiveAction")
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    b.Property<DateOnly>("Day")
                        .HasColumnType("date");

                    b.Property<string>("Note")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<bool>("Pass")
                        .HasColumnType("boolean");

                    b.Property<Guid>("TestId")
                        .HasColumnType("uuid");

                    b.Property<decimal>("Value")
                        .HasColumnType("numeric(18,6)");

                    b.HasKey("Id");

                    b.HasIndex("ActionBy");

                    b.HasIndex("By");

                    b.HasIndex("ControlId", "Day");

                    b.HasIndex("TestId", "Day");

                    b.ToTable("qc_runs", null, t =>
                        {
                            t.HasCheckConstraint("ck_qc_runs_action", "(\"CorrectiveAction\" IS NULL) = (\"ActionBy\" IS NULL) AND (\"ActionBy\" IS NULL) = (\"ActionAt\" IS NULL)");

                            t.HasCheckConstraint("ck_qc_runs_action_on_failure", "\"CorrectiveAction\" IS NULL OR NOT \"Pass\"");
                        });
                });

            modelBuilder.Entity("Lab.Domain.ReceiptPrint", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bigint");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<long>("Id"));

                    b.Property<DateTimeOffset>("At")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("By")
                        .HasColumnType("uuid");

                    b.Property<Guid>("PaymentId")
                        .HasColumnType("uuid");

                    b.HasKey("Id");

                    b.HasIndex("By");

                    b.HasIndex("PaymentId");

                    b.ToTable("receipt_prints", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.ReferenceRule", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<int>("AgeFrom")
                        .HasColumnType("integer");

                    b.Property<string>("AgeFromUnit")
                        .IsRequired()
                        .HasMaxLength(1)
                        .HasColumnType("character varying(1)");

                    b.Property<int?>("AgeTo")
                        .HasColumnType("integer");

                    b.Property<string>("AgeToUnit")
                        .HasMaxLength(1)
                        .HasColumnType("character varying(1)");

                    b.Property<Guid>("ComponentId")
                        .HasColumnType("uuid");

                    b.Property<decimal?>("High")
                        .HasColumnType("numeric(18,6)");

                    b.Property<string>("Kind")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<decimal?>("Low")
                        .HasColumnType("numeric(18,6)");

                    b.Property<string>("Sex")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<int>("SortOrder")
                        .HasColumnType("integer");

                    b.Property<string>("Text")
                        .HasMaxLength(60)
                        .HasColumnType("character varying(60)");

                    b.HasKey("Id");

                    b.HasIndex("ComponentId");

                    b.ToTable("reference_rules", null, t =>
                        {
                            t.HasCheckConstraint("ck_reference_rules_age", "\"AgeFrom\" >= 0 AND \"AgeFromUnit\" IN ('d','m','y') AND ((\"AgeTo\" IS NULL AND \"AgeToUnit\" IS NULL) OR (\"AgeTo\" >= 0 AND \"AgeToUnit\" IN ('d','m','y')))");

                            t.HasCheckConstraint("ck_reference_rules_kind", "\"Kind\" IN ('normal','critical')");

                            t.HasCheckConstraint("ck_reference_rules_limits", "\"Low\" IS NULL OR \"High\" IS NULL OR \"Low\" < \"High\"");

                            t.HasCheckConstraint("ck_reference_rules_sex", "\"Sex\" IN ('any','male','female')");
                        });
                });

            modelBuilder.Entity("Lab.Domain.ReferringDoctor", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<bool>("IsActive")
                        .HasColumnType("boolean");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(150)
                        .HasColumnType("character varying(150)");

                    b.Property<string>("NameKey")
                        .IsRequired()
                        .HasMaxLength(150)
                        .HasColumnType("character varying(150)");

                    b.Property<string>("Phone")
                        .HasMaxLength(60)
                        .HasColumnType("character varying(60)");

                    b.Property<string>("Specialty")
                        .HasMaxLength(120)
                        .HasColumnType("character varying(120)");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.Property<string>("Workplace")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.HasKey("Id");

                    b.HasIndex("NameKey");

                    b.ToTable("referring_doctors", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.Refund", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<decimal>("Amount")
                        .HasColumnType("numeric(18,2)");

                    b.Property<Guid?>("CashSessionId")
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTimeOffset?>("DecidedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("DecidedBy")
                        .HasColumnType("uuid");

                    b.Property<string>("DecisionNote")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<Guid>("InvoiceId")
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset?>("PaidAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("PaidBy")
                        .HasColumnType("uuid");

                    b.Property<string>("Reason")
                        .IsRequired()
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<Guid>("RequestedBy")
                        .HasColumnType("uuid");

                    b.Property<string>("Status")
                        .IsRequired()
                        .HasMaxLength(12)
                        .HasColumnType("character varying(12)");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.Property<string>("VoucherNo")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.HasKey("Id");

                    b.HasIndex("CashSessionId");

                    b.HasIndex("DecidedBy");

                    b.HasIndex("InvoiceId");

                    b.HasIndex("PaidBy");

                    b.HasIndex("RequestedBy");

                    b.HasIndex("VoucherNo")
                        .IsUnique();

                    b.ToTable("refunds", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.ReportFile", b =>
                {
                    b.Property<Guid>("ReportVersionId")
                        .HasColumnType("uuid");

                    b.Property<byte[]>("Pdf")
                        .IsRequired()
                        .HasColumnType("bytea");

                    b.HasKey("ReportVersionId");

                    b.ToTable("report_files", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.ReportOutput", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bigint");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<long>("Id"));

                    b.Property<DateTimeOffset>("At")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("By")
                        .HasColumnType("uuid");

                    b.Property<string>("Kind")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<string>("Reason")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<Guid>("ReportVersionId")
                        .HasColumnType("uuid");

                    b.HasKey("Id");

                    b.HasIndex("By");

                    b.HasIndex("ReportVersionId");

                    b.ToTable("report_outputs", null, t =>
                        {
                            t.HasCheckConstraint("ck_report_outputs_kind", "\"Kind\" IN ('print','export')");
                        });
                });

            modelBuilder.Entity("Lab.Domain.ReportTemplate", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("DepartmentId")
                        .HasColumnType("uuid");

                    b.Property<string>("Footer")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<string>("Language")
                        .IsRequired()
                        .HasMaxLength(2)
                        .HasColumnType("character varying(2)");

                    b.Property<string>("Paper")
                        .IsRequired()
                        .HasMaxLength(2)
                        .HasColumnType("character varying(2)");

                    b.Property<Guid>("SavedBy")
                        .HasColumnType("uuid");

                    b.Property<bool>("ShowLogo")
                        .HasColumnType("boolean");

                    b.Property<bool>("ShowSignature")
                        .HasColumnType("boolean");

                    b.Property<bool>("ShowStamp")
                        .HasColumnType("boolean");

                    b.Property<string>("Title")
                        .HasMaxLength(120)
                        .HasColumnType("character varying(120)");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.Property<int>("VersionNo")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    b.HasIndex("SavedBy");

                    b.HasIndex("DepartmentId", "VersionNo")
                        .IsUnique();

                    NpgsqlIndexBuilderExtensions.AreNullsDistinct(b.HasIndex("DepartmentId", "VersionNo"), false);

                    b.ToTable("report_templates", null, t =>
                        {
                            t.HasCheckConstraint("ck_report_templates_language", "\"Language\" IN ('ku','ar','en')");

                            t.HasCheckConstraint("ck_report_templates_paper", "\"Paper\" IN ('A4','A5')");

                            t.HasCheckConstraint("ck_report_templates_version", "\"VersionNo\" >= 1");
                        });
                });

            modelBuilder.Entity("Lab.Domain.ReportVersion", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<string>("ContentSha256")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character(64)")
                        .IsFixedLength();

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("DepartmentId")
                        .HasColumnType("uuid");

                    b.Property<bool>("HasAmendment")
                        .HasColumnType("boolean");

                    b.Property<DateTimeOffset>("IssuedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("IssuedBy")
                        .HasColumnType("uuid");

                    b.Property<string>("Language")
                        .IsRequired()
                        .HasMaxLength(2)
                        .HasColumnType("character varying(2)");

                    b.Property<Guid>("OrderId")
                        .HasColumnType("uuid");

                    b.Property<int>("PageCount")
                        .HasColumnType("integer");

                    b.Property<string>("Paper")
                        .IsRequired()
                        .HasMaxLength(2)
                        .HasColumnType("character varying(2)");

                    b.Property<string>("PdfSha256")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character(64)")
                        .IsFixedLength();

                    b.Property<int>("PendingTests")
                        .HasColumnType("integer");

                    b.Property<int>("PrintCount")
                        .HasColumnType("integer");

                    b.Property<int>("ReleasedTests")
                        .HasColumnType("integer");

                    b.Property<string>("Snapshot")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<Guid?>("SupersedesId")
                        .HasColumnType("uuid");

                    b.Property<Guid?>("TemplateId")
                        .HasColumnType("uuid");

                    b.Property<int>("TemplateVersionNo")
                        .HasColumnType("integer");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.Property<int>("VersionNo")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    b.HasIndex("DepartmentId");

                    b.HasIndex("IssuedAt");

                    b.HasIndex("IssuedBy");

                    b.HasIndex("SupersedesId");

                    b.HasIndex("TemplateId");

                    b.HasIndex("OrderId", "DepartmentId", "VersionNo")
                        .IsUnique();

                    NpgsqlIndexBuilderExtensions.AreNullsDistinct(b.HasIndex("OrderId", "DepartmentId", "VersionNo"), false);

                    b.ToTable("report_versions", null, t =>
                        {
                            t.HasCheckConstraint("ck_report_versions_released", "\"ReleasedTests\" >= 1 AND \"PendingTests\" >= 0");

                            t.HasCheckConstraint("ck_report_versions_supersedes", "(\"VersionNo\" = 1) = (\"SupersedesId\" IS NULL)");

                            t.HasCheckConstraint("ck_report_versions_version", "\"VersionNo\" >= 1 AND \"PrintCount\" >= 0 AND \"PageCount\" >= 1");
                        });
                });

            modelBuilder.Entity("Lab.Domain.ResultValue", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<string>("Code")
                        .IsRequired()
                        .HasMaxLength(30)
                        .HasColumnType("character varying(30)");

                    b.Property<Guid>("ComponentId")
                        .HasColumnType("uuid");

                    b.Property<decimal?>("CriticalHigh")
                        .HasColumnType("numeric(18,6)");

                    b.Property<decimal?>("CriticalLow")
                        .HasColumnType("numeric(18,6)");

                    b.Property<string>("CriticalText")
                        .HasMaxLength(60)
                        .HasColumnType("character varying(60)");

                    b.Property<string>("Flag")
                        .HasMaxLength(12)
                        .HasColumnType("character varying(12)");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(120)
                        .HasColumnType("character varying(120)");

                    b.Property<decimal?>("NormalHigh")
                        .HasColumnType("numeric(18,6)");

                    b.Property<decimal?>("NormalLow")
                        .HasColumnType("numeric(18,6)");

                    b.Property<string>("NormalText")
                        .HasMaxLength(60)
                        .HasColumnType("character varying(60)");

                    b.Property<decimal?>("Number")
                        .HasColumnType("numeric(24,6)");

                    b.Property<string>("ResultType")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<Guid>("ResultVersionId")
                        .HasColumnType("uuid");

                    b.Property<string>("Section")
                        .HasMaxLength(60)
                        .HasColumnType("character varying(60)");

                    b.Property<int>("SortOrder")
                        .HasColumnType("integer");

                    b.Property<string>("Text")
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)");

                    b.Property<string>("Unit")
                        .HasMaxLength(30)
                        .HasColumnType("character varying(30)");

                    b.HasKey("Id");

                    b.HasIndex("ComponentId");

                    b.HasIndex("ResultVersionId", "Code")
                        .IsUnique();

                    b.ToTable("result_values", null, t =>
                        {
                            t.HasCheckConstraint("ck_result_values_flag", "\"Flag\" IS NULL OR \"Flag\" IN ('N','L','H','LL','HH','A','unconfigured')");

                            t.HasCheckConstraint("ck_result_values_shape", "(\"ResultType\" = 'numeric' AND \"Text\" IS NULL) OR (\"ResultType\" <> 'numeric' AND \"Number\" IS NULL)");

                            t.HasCheckConstraint("ck_result_values_type", "\"ResultType\" IN ('numeric','choice','text')");
                        });
                });

            modelBuilder.Entity("Lab.Domain.ResultVersion", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<string>("AmendReason")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.PrimitiveCollection<List<Guid>>("EditedBy")
                        .IsRequired()
                        .HasColumnType("uuid[]");

                    b.Property<DateTimeOffset>("EnteredAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("EnteredBy")
                        .HasColumnType("uuid");

                    b.Property<string>("InterpretationAr")
                        .HasMaxLength(4000)
                        .HasColumnType("character varying(4000)");

                    b.Property<string>("InterpretationEn")
                        .HasMaxLength(4000)
                        .HasColumnType("character varying(4000)");

                    b.Property<Guid?>("InterpretationId")
                        .HasColumnType("uuid");

                    b.Property<string>("InterpretationKu")
                        .HasMaxLength(4000)
                        .HasColumnType("character varying(4000)");

                    b.Property<Guid?>("QcOverrideBy")
                        .HasColumnType("uuid");

                    b.Property<string>("QcOverrideReason")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<string>("QcState")
                        .HasMaxLength(14)
                        .HasColumnType("character varying(14)");

                    b.Property<DateTimeOffset?>("ReleasedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("ReleasedBy")
                        .HasColumnType("uuid");

                    b.Property<Guid>("ResultId")
                        .HasColumnType("uuid");

                    b.Property<string>("ReturnReason")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<DateTimeOffset?>("ReturnedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("ReturnedBy")
                        .HasColumnType("uuid");

                    b.Property<int>("Revision")
                        .HasColumnType("integer");

                    b.Property<bool>("SelfApproved")
                        .HasColumnType("boolean");

                    b.Property<Guid>("SpecimenId")
                        .HasColumnType("uuid");

                    b.Property<string>("Status")
                        .IsRequired()
                        .HasMaxLength(12)
                        .HasColumnType("character varying(12)");

                    b.Property<Guid>("TestVersionId")
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.Property<int>("VersionNo")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    b.HasIndex("EnteredBy");

                    b.HasIndex("InterpretationId");

                    b.HasIndex("QcOverrideBy");

                    b.HasIndex("ReleasedBy");

                    b.HasIndex("ReturnedBy");

                    b.HasIndex("SpecimenId");

                    b.HasIndex("TestVersionId");

                    b.HasIndex("ResultId", "VersionNo")
                        .IsUnique();

                    b.HasIndex(new[] { "ResultId" }, "IX_result_versions_one_open")
                        .IsUnique()
                        .HasFilter("\"Status\" IN ('entered','returned')");

                    b.HasIndex(new[] { "ResultId" }, "IX_result_versions_one_released")
                        .IsUnique()
                        .HasFilter("\"Status\" = 'released'");

                    b.ToTable("result_versions", null, t =>
                        {
                            t.HasCheckConstraint("ck_result_versions_amend", "\"VersionNo\" = 1 OR \"AmendReason\" IS NOT NULL");

                            t.HasCheckConstraint("ck_result_versions_qc_override", "(\"QcOverrideReason\" IS NULL) = (\"QcOverrideBy\" IS NULL) AND (\"QcState\" IS NULL OR \"QcState\" IN ('not_required','valid') OR \"QcOverrideReason\" IS NOT NULL) AND (\"QcOverrideReason\" IS NULL OR \"QcState\" IN ('missing','failed'))");

                            t.HasCheckConstraint("ck_result_versions_qc_state", "\"QcState\" IS NULL OR \"QcState\" IN ('not_required','valid','missing','failed')");

                            t.HasCheckConstraint("ck_result_versions_released", "\"Status\" NOT IN ('released','superseded') OR (\"ReleasedBy\" IS NOT NULL AND \"ReleasedAt\" IS NOT NULL)");

                            t.HasCheckConstraint("ck_result_versions_returned", "\"Status\" <> 'returned' OR \"ReturnReason\" IS NOT NULL");

                            t.HasCheckConstraint("ck_result_versions_status", "\"Status\" IN ('entered','returned','released','superseded')");

                            t.HasCheckConstraint("ck_result_versions_two_people", "\"ReleasedBy\" IS NULL OR \"SelfApproved\" OR NOT (\"ReleasedBy\" = ANY (\"EditedBy\"))");
                        });
                });

            modelBuilder.Entity("Lab.Domain.Role", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<string>("Code")
                        .IsRequired()
                        .HasMaxLength(40)
                        .HasColumnType("character varying(40)");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("NameAr")
                        .IsRequired()
                        .HasMaxLength(120)
                        .HasColumnType("character varying(120)");

                    b.Property<string>("NameEn")
                        .IsRequired()
                        .HasMaxLength(120)
                        .HasColumnType("character varying(120)");

                    b.Property<string>("NameKu")
                        .IsRequired()
                        .HasMaxLength(120)
                        .HasColumnType("character varying(120)");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.HasIndex("Code")
                        .IsUnique();

                    b.ToTable("roles", (string)null);

                    b.HasData(
                        new
                        {
                            Id = new Guid("2f02995d-5144-e93b-b545-4fea4181c37b"),
                            Code = "owner",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            NameAr = "المالك (المدير التنفيذي)",
                            NameEn = "Owner (CEO)",
                            NameKu = "خاوەن (CEO)",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("e55d7525-e6af-d432-a18a-1b44247d0ac2"),
                            Code = "admin",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            NameAr = "مدير النظام",
                            NameEn = "Administrator",
                            NameKu = "بەڕێوەبەری سیستەم",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("dd2c63eb-eb5b-de39-8d78-e5dbbd103a4a"),
                            Code = "receptionist",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            NameAr = "الاستقبال",
                            NameEn = "Receptionist",
                            NameKu = "پێشوازی",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("919b3ede-6598-1e39-b6ab-55d9d4ca7a08"),
                            Code = "cashier",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            NameAr = "أمين الصندوق",
                            NameEn = "Cashier",
                            NameKu = "قاسە",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("63f8d94b-88a0-223a-8620-f0640111b572"),
                            Code = "collector",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            NameAr = "سحب العينات",
                            NameEn = "Sample collector",
                            NameKu = "وەرگری نموونە",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("0ffcfee7-531a-a133-9a4a-60e5050abf8d"),
                            Code = "technician",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            NameAr = "فني مختبر",
                            NameEn = "Technician",
                            NameKu = "تەکنیکار",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("31e4689f-d7de-b035-8ffc-2f57861b1276"),
                            Code = "reviewer",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            NameAr = "المراجع المخوّل",
                            NameEn = "Authorized reviewer",
                            NameKu = "پێداچووەری دەسەڵاتدار",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("2cb40c23-5515-d830-8d5a-7a0e30f91849"),
                            Code = "accountant",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            NameAr = "المحاسب",
                            NameEn = "Accountant",
                            NameKu = "ژمێریار",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("25f91fc9-bba4-b53d-933d-058760c52552"),
                            Code = "auditor",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            NameAr = "المدقق",
                            NameEn = "Auditor",
                            NameKu = "وردبین",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("90d900c5-0b59-4439-86d9-787c2e5ebb80"),
                            Code = "storekeeper",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            NameAr = "أمين المخزن",
                            NameEn = "Storekeeper",
                            NameKu = "کۆگاوان",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        });
                });

            modelBuilder.Entity("Lab.Domain.RolePermission", b =>
                {
                    b.Property<string>("PermissionCode")
                        .HasColumnType("text");

                    b.Property<Guid>("RoleId")
                        .HasColumnType("uuid");

                    b.HasKey("PermissionCode", "RoleId");

                    b.HasIndex("RoleId");

                    b.ToTable("role_permissions", (string)null);

                    b.HasData(
                        new
                        {
                            PermissionCode = "users.manage",
                            RoleId = new Guid("2f02995d-5144-e93b-b545-4fea4181c37b")
                        },
                        new
                        {
                            PermissionCode = "settings.manage",
                            RoleId = new Guid("2f02995d-5144-e93b-b545-4fea4181c37b")
                        },
                        new
                        {
                            PermissionCode = "departments.manage",
                            RoleId = new Guid("2f02995d-5144-e93b-b545-4fea4181c37b")
                        },
                        new
                        {
                            PermissionCode = "backup.manage",
                            RoleId = new Guid("2f02995d-5144-e93b-b545-4fea4181c37b")
                        },
                        new
                        {
                            PermissionCode = "audit.read",
                            RoleId = new Guid("2f02995d-5144-e93b-b545-4fea4181c37b")
                        },
                        new
                        {
                            PermissionCode = "catalog.manage",
                            RoleId = new Guid("2f02995d-5144-e93b-b545-4fea4181c37b")
                        },
                        new
                        {
                            PermissionCode = "instruments.manage",
                            RoleId = new Guid("2f02995d-5144-e93b-b545-4fea4181c37b")
                        },
                        new
                        {
                            PermissionCode = "patients.read",
                            RoleId = new Guid("2f02995d-5144-e93b-b545-4fea4181c37b")
                        },
                        new
                        {
                            PermissionCode = "patients.write",
                            RoleId = new Guid("2f02995d-5144-e93b-b545-4fea4181c37b")
                        },
                        new
                        {
                            PermissionCode = "orders.write",
                            RoleId = new Guid("2f02995d-5144-e93b-b545-4fea4181c37b")
                        },
                        new
                        {
                            PermissionCode = "specimens.write",
                            RoleId = new Guid("2f02995d-5144-e93b-b545-4fea4181c37b")
                        },
                        new
                        {
                            PermissionCode = "tests.setup",
                            RoleId = new Guid("2f02995d-5144-e93b-b545-4fea4181c37b")
                        },
                        new
                        {
                            PermissionCode = "results.enter",
                            RoleId = new Guid("2f02995d-5144-e93b-b545-4fea4181c37b")
                        },
                        new
                        {
                            PermissionCode = "results.review",
                            RoleId = new Guid("2f02995d-5144-e93b-b545-4fea4181c37b")
                        },
                        new
                        {
                            PermissionCode = "results.release",
                            RoleId = new Guid("2f02995d-5144-e93b-b545-4fea4181c37b")
                        },
                        new
                        {
                            PermissionCode = "results.amend",
                            RoleId = new Guid("2f02995d-5144-e93b-b545-4fea4181c37b")
                        },
                        new
                        {
                            PermissionCode = "critical.notify",
                            RoleId = new Guid("2f02995d-5144-e93b-b545-4fea4181c37b")
                        },
                        new
                        {
                            PermissionCode = "reports.print",
                            RoleId = new Guid("2f02995d-5144-e93b-b545-4fea4181c37b")
                        },
                        new
                        {
                            PermissionCode = "qc.run",
                            RoleId = new Guid("2f02995d-5144-e93b-b545-4fea4181c37b")
                        },
                        new
                        {
                            PermissionCode = "qc.manage",
                            RoleId = new Guid("2f02995d-5144-e93b-b545-4fea4181c37b")
                        },
                        new
                        {
                            PermissionCode = "invoices.write",
                            RoleId = new Guid("2f02995d-5144-e93b-b545-4fea4181c37b")
                        },
                        new
                        {
                            PermissionCode = "payments.write",
                            RoleId = new Guid("2f02995d-5144-e93b-b545-4fea4181c37b")
                        },
                        new
                        {
                            PermissionCode = "refunds.write",
                            RoleId = new Guid("2f02995d-5144-e93b-b545-4fea4181c37b")
                        },
                        new
                        {
                            PermissionCode = "discounts.approve",
                            RoleId = new Guid("2f02995d-5144-e93b-b545-4fea4181c37b")
                        },
                        new
                        {
                            PermissionCode = "refunds.approve",
                            RoleId = new Guid("2f02995d-5144-e93b-b545-4fea4181c37b")
                        },
                        new
                        {
                            PermissionCode = "cash.manage",
                            RoleId = new Guid("2f02995d-5144-e93b-b545-4fea4181c37b")
                        },
                        new
                        {
                            PermissionCode = "expenses.write",
                            RoleId = new Guid("2f02995d-5144-e93b-b545-4fea4181c37b")
                        },
                        new
                        {
                            PermissionCode = "finance.reports",
                            RoleId = new Guid("2f02995d-5144-e93b-b545-4fea4181c37b")
                        },
                        new
                        {
                            PermissionCode = "periods.close",
                            RoleId = new Guid("2f02995d-5144-e93b-b545-4fea4181c37b")
                        },
                        new
                        {
                            PermissionCode = "suppliers.pay",
                            RoleId = new Guid("2f02995d-5144-e93b-b545-4fea4181c37b")
                        },
                        new
                        {
                            PermissionCode = "inventory.manage",
                            RoleId = new Guid("2f02995d-5144-e93b-b545-4fea4181c37b")
                        },
                        new
                        {
                            PermissionCode = "users.manage",
                            RoleId = new Guid("e55d7525-e6af-d432-a18a-1b44247d0ac2")
                        },
                        new
                        {
                            PermissionCode = "settings.manage",
                            RoleId = new Guid("e55d7525-e6af-d432-a18a-1b44247d0ac2")
                        },
                        new
                        {
                            PermissionCode = "departments.manage",
                            RoleId = new Guid("e55d7525-e6af-d432-a18a-1b44247d0ac2")
                        },
                        new
                        {
                            PermissionCode = "backup.manage",
                            RoleId = new Guid("e55d7525-e6af-d432-a18a-1b44247d0ac2")
                        },
                        new
                        {
                            PermissionCode = "audit.read",
                            RoleId = new Guid("e55d7525-e6af-d432-a18a-1b44247d0ac2")
                        },
                        new
                        {
                            PermissionCode = "catalog.manage",
                            RoleId = new Guid("e55d7525-e6af-d432-a18a-1b44247d0ac2")
                        },
                        new
                        {
                            PermissionCode = "instruments.manage",
                            RoleId = new Guid("e55d7525-e6af-d432-a18a-1b44247d0ac2")
                        },
                        new
                        {
                            PermissionCode = "patients.read",
                            RoleId = new Guid("dd2c63eb-eb5b-de39-8d78-e5dbbd103a4a")
                        },
                        new
                        {
                            PermissionCode = "patients.write",
                            RoleId = new Guid("dd2c63eb-eb5b-de39-8d78-e5dbbd103a4a")
                        },
                        new
                        {
                            PermissionCode = "orders.write",
                            RoleId = new Guid("dd2c63eb-eb5b-de39-8d78-e5dbbd103a4a")
                        },
                        new
                        {
                            PermissionCode = "invoices.write",
                            RoleId = new Guid("919b3ede-6598-1e39-b6ab-55d9d4ca7a08")
                        },
                        new
                        {
                            PermissionCode = "payments.write",
                            RoleId = new Guid("919b3ede-6598-1e39-b6ab-55d9d4ca7a08")
                        },
                        new
                        {
                            PermissionCode = "refunds.write",
                            RoleId = new Guid("919b3ede-6598-1e39-b6ab-55d9d4ca7a08")
                        },
                        new
                        {
                            PermissionCode = "cash.manage",
                            RoleId = new Guid("919b3ede-6598-1e39-b6ab-55d9d4ca7a08")
                        },
                        new
                        {
                            PermissionCode = "patients.read",
                            RoleId = new Guid("63f8d94b-88a0-223a-8620-f0640111b572")
                        },
                        new
                        {
                            PermissionCode = "specimens.write",
                            RoleId = new Guid("63f8d94b-88a0-223a-8620-f0640111b572")
                        },
                        new
                        {
                            PermissionCode = "patients.read",
                            RoleId = new Guid("0ffcfee7-531a-a133-9a4a-60e5050abf8d")
                        },
                        new
                        {
                            PermissionCode = "specimens.write",
                            RoleId = new Guid("0ffcfee7-531a-a133-9a4a-60e5050abf8d")
                        },
                        new
                        {
                            PermissionCode = "results.enter",
                            RoleId = new Guid("0ffcfee7-531a-a133-9a4a-60e5050abf8d")
                        },
                        new
                        {
                            PermissionCode = "qc.run",
                            RoleId = new Guid("0ffcfee7-531a-a133-9a4a-60e5050abf8d")
                        },
                        new
                        {
                            PermissionCode = "patients.read",
                            RoleId = new Guid("31e4689f-d7de-b035-8ffc-2f57861b1276")
                        },
                        new
                        {
                            PermissionCode = "results.enter",
                            RoleId = new Guid("31e4689f-d7de-b035-8ffc-2f57861b1276")
                        },
                        new
                        {
                            PermissionCode = "results.review",
                            RoleId = new Guid("31e4689f-d7de-b035-8ffc-2f57861b1276")
                        },
                        new
                        {
                            PermissionCode = "results.release",
                            RoleId = new Guid("31e4689f-d7de-b035-8ffc-2f57861b1276")
                        },
                        new
                        {
                            PermissionCode = "results.amend",
                            RoleId = new Guid("31e4689f-d7de-b035-8ffc-2f57861b1276")
                        },
                        new
                        {
                            PermissionCode = "critical.notify",
                            RoleId = new Guid("31e4689f-d7de-b035-8ffc-2f57861b1276")
                        },
                        new
                        {
                            PermissionCode = "reports.print",
                            RoleId = new Guid("31e4689f-d7de-b035-8ffc-2f57861b1276")
                        },
                        new
                        {
                            PermissionCode = "tests.setup",
                            RoleId = new Guid("31e4689f-d7de-b035-8ffc-2f57861b1276")
                        },
                        new
                        {
                            PermissionCode = "qc.run",
                            RoleId = new Guid("31e4689f-d7de-b035-8ffc-2f57861b1276")
                        },
                        new
                        {
                            PermissionCode = "qc.manage",
                            RoleId = new Guid("31e4689f-d7de-b035-8ffc-2f57861b1276")
                        },
                        new
                        {
                            PermissionCode = "finance.reports",
                            RoleId = new Guid("2cb40c23-5515-d830-8d5a-7a0e30f91849")
                        },
                        new
                        {
                            PermissionCode = "expenses.write",
                            RoleId = new Guid("2cb40c23-5515-d830-8d5a-7a0e30f91849")
                        },
                        new
                        {
                            PermissionCode = "discounts.approve",
                            RoleId = new Guid("2cb40c23-5515-d830-8d5a-7a0e30f91849")
                        },
                        new
                        {
                            PermissionCode = "refunds.approve",
                            RoleId = new Guid("2cb40c23-5515-d830-8d5a-7a0e30f91849")
                        },
                        new
                        {
                            PermissionCode = "periods.close",
                            RoleId = new Guid("2cb40c23-5515-d830-8d5a-7a0e30f91849")
                        },
                        new
                        {
                            PermissionCode = "suppliers.pay",
                            RoleId = new Guid("2cb40c23-5515-d830-8d5a-7a0e30f91849")
                        },
                        new
                        {
                            PermissionCode = "audit.read",
                            RoleId = new Guid("25f91fc9-bba4-b53d-933d-058760c52552")
                        },
                        new
                        {
                            PermissionCode = "inventory.manage",
                            RoleId = new Guid("90d900c5-0b59-4439-86d9-787c2e5ebb80")
                        });
                });

            modelBuilder.Entity("Lab.Domain.Session", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<string>("ClientName")
                        .HasMaxLength(120)
                        .HasColumnType("character varying(120)");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTimeOffset>("ExpiresAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTimeOffset>("LastSeenAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTimeOffset?>("RevokedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("TokenHash")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)");

                    b.Property<Guid>("UserId")
                        .HasColumnType("uuid");

                    b.HasKey("Id");

                    b.HasIndex("TokenHash")
                        .IsUnique();

                    b.HasIndex("UserId", "RevokedAt");

                    b.ToTable("sessions", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.Specimen", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset>("CollectedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("CollectedBy")
                        .HasColumnType("uuid");

                    b.Property<string>("Condition")
                        .HasMaxLength(24)
                        .HasColumnType("character varying(24)");

                    b.Property<string>("ConditionNote")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("IdempotencyKey")
                        .HasColumnType("uuid");

                    b.Property<string>("Notes")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<Guid>("OrderId")
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset?>("ReceivedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("ReceivedBy")
                        .HasColumnType("uuid");

                    b.Property<Guid?>("RecollectOfId")
                        .HasColumnType("uuid");

                    b.Property<string>("RejectReason")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<DateTimeOffset?>("RejectedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("RejectedBy")
                        .HasColumnType("uuid");

                    b.Property<string>("RequestHash")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)");

                    b.Property<string>("SpecimenNo")
                        .IsRequired()
                        .HasMaxLength(11)
                        .HasColumnType("character varying(11)");

                    b.Property<string>("SpecimenType")
                        .IsRequired()
                        .HasMaxLength(80)
                        .HasColumnType("character varying(80)");

                    b.Property<string>("Status")
                        .IsRequired()
                        .HasMaxLength(12)
                        .HasColumnType("character varying(12)");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.HasIndex("CollectedAt");

                    b.HasIndex("CollectedBy");

                    b.HasIndex("IdempotencyKey")
                        .IsUnique();

                    b.HasIndex("OrderId");

                    b.HasIndex("ReceivedBy");

                    b.HasIndex("RecollectOfId")
                        .IsUnique()
                        .HasFilter("\"RecollectOfId\" IS NOT NULL");

                    b.HasIndex("RejectedBy");

                    b.HasIndex("SpecimenNo")
                        .IsUnique();

                    b.ToTable("specimens", null, t =>
                        {
                            t.HasCheckConstraint("ck_specimens_condition", "\"Condition\" IS NULL OR \"Condition\" IN ('acceptable','hemolyzed','lipemic','icteric','clotted','insufficient_volume','other')");

                            t.HasCheckConstraint("ck_specimens_no", "\"SpecimenNo\" ~ '^[0-9]{11}$'");

                            t.HasCheckConstraint("ck_specimens_received", "\"Status\" <> 'received' OR (\"ReceivedAt\" IS NOT NULL AND \"Condition\" IS NOT NULL)");

                            t.HasCheckConstraint("ck_specimens_reject_reason", "\"Status\" <> 'rejected' OR \"RejectReason\" IS NOT NULL");

                            t.HasCheckConstraint("ck_specimens_status", "\"Status\" IN ('collected','received','rejected')");
                        });
                });

            modelBuilder.Entity("Lab.Domain.SpecimenDayCounter", b =>
                {
                    b.Property<DateOnly>("Day")
                        .HasColumnType("date");

                    b.Property<int>("Last")
                        .HasColumnType("integer");

                    b.HasKey("Day");

                    b.ToTable("specimen_day_counters", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.SpecimenEvent", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<string>("Action")
                        .IsRequired()
                        .HasMaxLength(24)
                        .HasColumnType("character varying(24)");

                    b.Property<DateTimeOffset>("At")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("By")
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Detail")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<Guid>("SpecimenId")
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.HasIndex("By");

                    b.HasIndex("SpecimenId", "At");

                    b.ToTable("specimen_events", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.SpecimenItem", b =>
                {
                    b.Property<Guid>("SpecimenId")
                        .HasColumnType("uuid");

                    b.Property<Guid>("OrderItemId")
                        .HasColumnType("uuid");

                    b.Property<bool>("Active")
                        .HasColumnType("boolean");

                    b.HasKey("SpecimenId", "OrderItemId");

                    b.HasIndex("OrderItemId")
                        .IsUnique()
                        .HasDatabaseName("IX_specimen_items_active_item")
                        .HasFilter("\"Active\"");

                    b.ToTable("specimen_items", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.StockIssue", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateOnly>("Day")
                        .HasColumnType("date");

                    b.Property<Guid>("DepartmentId")
                        .HasColumnType("uuid");

                    b.Property<Guid>("IdempotencyKey")
                        .HasColumnType("uuid");

                    b.Property<string>("IssueNo")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<Guid>("IssuedBy")
                        .HasColumnType("uuid");

                    b.Property<Guid>("ItemId")
                        .HasColumnType("uuid");

                    b.Property<string>("Note")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<decimal>("Quantity")
                        .HasColumnType("numeric(18,3)");

                    b.Property<string>("RequestHash")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<decimal>("Value")
                        .HasColumnType("numeric(18,2)");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.HasIndex("Day");

                    b.HasIndex("DepartmentId");

                    b.HasIndex("IdempotencyKey")
                        .IsUnique();

                    b.HasIndex("IssueNo")
                        .IsUnique();

                    b.HasIndex("IssuedBy");

                    b.HasIndex("ItemId");

                    b.ToTable("stock_issues", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.StockMovement", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bigint");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<long>("Id"));

                    b.Property<DateTimeOffset>("At")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("By")
                        .HasColumnType("uuid");

                    b.Property<Guid?>("DepartmentId")
                        .HasColumnType("uuid");

                    b.Property<Guid>("ItemId")
                        .HasColumnType("uuid");

                    b.Property<string>("Kind")
                        .IsRequired()
                        .HasMaxLength(12)
                        .HasColumnType("character varying(12)");

                    b.Property<Guid>("LotId")
                        .HasColumnType("uuid");

                    b.Property<decimal>("Quantity")
                        .HasColumnType("numeric(18,3)");

                    b.Property<string>("Reason")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<string>("Reference")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<decimal>("Value")
                        .HasColumnType("numeric(18,2)");

                    b.HasKey("Id");

                    b.HasIndex("At");

                    b.HasIndex("By");

                    b.HasIndex("DepartmentId");

                    b.HasIndex("ItemId");

                    b.HasIndex("LotId");

                    b.HasIndex("Reference");

                    b.ToTable("stock_movements", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.Supplier", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<string>("Address")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<bool>("IsActive")
                        .HasColumnType("boolean");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(150)
                        .HasColumnType("character varying(150)");

                    b.Property<string>("Note")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<string>("Phone")
                        .HasMaxLength(30)
                        .HasColumnType("character varying(30)");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.ToTable("suppliers", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.SupplierPayment", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<decimal>("Amount")
                        .HasColumnType("numeric(18,2)");

                    b.Property<Guid?>("CashSessionId")
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateOnly>("Day")
                        .HasColumnType("date");

                    b.Property<Guid>("IdempotencyKey")
                        .HasColumnType("uuid");

                    b.Property<string>("Note")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)");

                    b.Property<Guid>("PaidBy")
                        .HasColumnType("uuid");

                    b.Property<string>("PaymentNo")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<string>("RequestHash")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)");

                    b.Property<string>("Source")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<Guid>("SupplierId")
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.HasIndex("CashSessionId");

                    b.HasIndex("Day");

                    b.HasIndex("IdempotencyKey")
                        .IsUnique();

                    b.HasIndex("PaidBy");

                    b.HasIndex("PaymentNo")
                        .IsUnique();

                    b.HasIndex("SupplierId");

                    b.ToTable("supplier_payments", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.TestComponent", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<string>("Choices")
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)");

                    b.Property<string>("Code")
                        .IsRequired()
                        .HasMaxLength(30)
                        .HasColumnType("character varying(30)");

                    b.Property<int?>("Decimals")
                        .HasColumnType("integer");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(120)
                        .HasColumnType("character varying(120)");

                    b.Property<string>("ResultType")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<string>("Section")
                        .HasMaxLength(60)
                        .HasColumnType("character varying(60)");

                    b.Property<int>("SortOrder")
                        .HasColumnType("integer");

                    b.Property<string>("Unit")
                        .HasMaxLength(30)
                        .HasColumnType("character varying(30)");

                    b.Property<Guid>("VersionId")
                        .HasColumnType("uuid");

                    b.HasKey("Id");

                    b.HasIndex("VersionId", "Code")
                        .IsUnique();

                    b.ToTable("test_components", null, t =>
                        {
                            t.HasCheckConstraint("ck_test_components_decimals", "\"Decimals\" IS NULL OR \"Decimals\" BETWEEN 0 AND 6");

                            t.HasCheckConstraint("ck_test_components_type", "\"ResultType\" IN ('numeric','choice','text')");
                        });

                    b.HasData(
                        new
                        {
                            Id = new Guid("2ad4b97e-ba68-9e39-a771-e5bd794fa2a0"),
                            Code = "GLU-F",
                            Name = "Glucose (fasting)",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "mg/dL",
                            VersionId = new Guid("61362b59-aa9d-c830-a30f-e57576d546c5")
                        },
                        new
                        {
                            Id = new Guid("493cbcb8-6b7b-a93d-98f4-49fe74b9dd11"),
                            Code = "GLU-R",
                            Name = "Glucose (random)",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "mg/dL",
                            VersionId = new Guid("da72f120-e1d1-1e32-984a-bdf992391b0d")
                        },
                        new
                        {
                            Id = new Guid("79992c2c-35aa-a537-97a3-7f5c81a86241"),
                            Code = "GLU-PP",
                            Name = "Glucose (2 h after meal)",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "mg/dL",
                            VersionId = new Guid("88271ee2-463a-da35-a5f7-0125fab6db51")
                        },
                        new
                        {
                            Id = new Guid("72dce286-b6ea-f83d-a7bb-b8b5ab6a6867"),
                            Code = "HBA1C",
                            Name = "HbA1c",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "%",
                            VersionId = new Guid("0c03771b-27d1-113d-8ae9-5af7ea8adfa7")
                        },
                        new
                        {
                            Id = new Guid("d2b8a99e-8ba4-7431-832c-6135ff31c44a"),
                            Code = "UREA",
                            Name = "Urea",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "mg/dL",
                            VersionId = new Guid("fb64a71c-5562-953d-9404-d310c5a1c3a0")
                        },
                        new
                        {
                            Id = new Guid("6d836e3a-42e9-1d31-a334-0da564ac612c"),
                            Code = "CREA",
                            Name = "Creatinine",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "mg/dL",
                            VersionId = new Guid("193c2741-e28d-5633-927f-9b9622d0b64c")
                        },
                        new
                        {
                            Id = new Guid("297fd122-274d-bf3e-bd4e-634851344002"),
                            Code = "UA",
                            Name = "Uric acid",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "mg/dL",
                            VersionId = new Guid("20915375-a2d9-d73e-b267-44874d16ae32")
                        },
                        new
                        {
                            Id = new Guid("e56b91bf-4dd4-ae34-8790-0db673dbfed2"),
                            Code = "NA",
                            Name = "Sodium",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "mmol/L",
                            VersionId = new Guid("469761b3-f253-cb3d-b067-dc574a23fc04")
                        },
                        new
                        {
                            Id = new Guid("77ba2085-d70c-b930-81c9-ee4b6c5af5f8"),
                            Code = "K",
                            Name = "Potassium",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "mmol/L",
                            VersionId = new Guid("46636a96-4a83-df31-97db-4aa73b96c78f")
                        },
                        new
                        {
                            Id = new Guid("cd89fc69-e4d6-7a34-8af8-c98e96ab9089"),
                            Code = "CL",
                            Name = "Chloride",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "mmol/L",
                            VersionId = new Guid("56c10adb-a482-7e35-84d0-2a3cd991b1a9")
                        },
                        new
                        {
                            Id = new Guid("82d91ce4-3a63-be3a-a562-4537e2f4215d"),
                            Code = "CA",
                            Name = "Calcium",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "mg/dL",
                            VersionId = new Guid("47771fc8-4944-0630-a579-1c8e4c832489")
                        },
                        new
                        {
                            Id = new Guid("7ace0f0a-5cf4-093c-a478-0664d333e64d"),
                            Code = "PHOS",
                            Name = "Phosphorus",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "mg/dL",
                            VersionId = new Guid("4cd68111-f849-2430-8599-04284e0fa306")
                        },
                        new
                        {
                            Id = new Guid("31847d2b-66b2-4f3e-bcf4-925edbeaee21"),
                            Code = "MG",
                            Name = "Magnesium",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "mg/dL",
                            VersionId = new Guid("d26590c1-d101-f135-bbc8-e8bb0df15004")
                        },
                        new
                        {
                            Id = new Guid("952448b5-d8d5-7936-a6f7-922ec0bcb719"),
                            Code = "ALT",
                            Name = "ALT",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "U/L",
                            VersionId = new Guid("d8c8b5db-4df4-5e33-93c2-94779a27866d")
                        },
                        new
                        {
                            Id = new Guid("10515cb1-00ce-183b-8897-758e3bee957e"),
                            Code = "AST",
                            Name = "AST",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "U/L",
                            VersionId = new Guid("7270f4a7-d81d-e733-a58d-73fecad5e536")
                        },
                        new
                        {
                            Id = new Guid("6a6be23e-718a-7731-99c9-ad19eab98ebc"),
                            Code = "ALP",
                            Name = "Alkaline phosphatase",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "U/L",
                            VersionId = new Guid("ea2262eb-0428-a03c-9113-8a55574c1a26")
                        },
                        new
                        {
                            Id = new Guid("6583507d-a5e5-253a-bf9e-7d864986ecc6"),
                            Code = "GGT",
                            Name = "GGT",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "U/L",
                            VersionId = new Guid("ffa0cf9b-3ad7-2e39-b90f-8c037efda8d3")
                        },
                        new
                        {
                            Id = new Guid("c3b06c26-37e1-e239-81ca-2a553babac25"),
                            Code = "TBIL",
                            Name = "Total bilirubin",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "mg/dL",
                            VersionId = new Guid("dbf380c8-7b2f-463a-97f2-1a655ebc5077")
                        },
                        new
                        {
                            Id = new Guid("36cd5d54-a863-ad3d-8577-a823b3c4f722"),
                            Code = "DBIL",
                            Name = "Direct bilirubin",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "mg/dL",
                            VersionId = new Guid("e46d0245-70f8-2f3c-961c-d9ef9671a845")
                        },
                        new
                        {
                            Id = new Guid("105c9e74-cbb4-5f3a-a44a-8b341ea7f013"),
                            Code = "TP",
                            Name = "Total protein",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "g/dL",
                            VersionId = new Guid("d8f3fa44-9823-f936-b59e-72d45fd2e6e8")
                        },
                        new
                        {
                            Id = new Guid("3820dea8-408e-b339-85ff-b922b4359e53"),
                            Code = "ALB",
                            Name = "Albumin",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "g/dL",
                            VersionId = new Guid("a31d05ce-f130-ef3d-b5fd-1f1b0b5639c6")
                        },
                        new
                        {
                            Id = new Guid("f15f9a1f-46bf-db3a-92fa-b28cf19fa2ed"),
                            Code = "CHOL",
                            Name = "Cholesterol",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "mg/dL",
                            VersionId = new Guid("8948a675-df52-5930-8744-10ceb4a1f7c3")
                        },
                        new
                        {
                            Id = new Guid("20d14565-d757-2936-9b54-73de2b5ef75e"),
                            Code = "TG",
                            Name = "Triglycerides",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "mg/dL",
                            VersionId = new Guid("d351bafa-1c13-2e30-973e-c535309b741f")
                        },
                        new
                        {
                            Id = new Guid("ff04df73-fc8c-c132-953c-9833fc5a81fd"),
                            Code = "HDL",
                            Name = "HDL cholesterol",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "mg/dL",
                            VersionId = new Guid("76dc2f8b-264c-4c39-a32d-ec964245f887")
                        },
                        new
                        {
                            Id = new Guid("3a855441-93e2-5d38-b129-a72f1ed99ada"),
                            Code = "LDL",
                            Name = "LDL cholesterol",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "mg/dL",
                            VersionId = new Guid("a0d84098-3d06-b93d-b365-61301bfe514d")
                        },
                        new
                        {
                            Id = new Guid("d33dc177-3b35-3e3f-858a-55f9112c329c"),
                            Code = "VLDL",
                            Name = "VLDL cholesterol",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "mg/dL",
                            VersionId = new Guid("e250e0fb-1046-7535-963b-482f996cdccc")
                        },
                        new
                        {
                            Id = new Guid("e6644e62-fd60-b736-ae3b-234b01dda7a2"),
                            Code = "CRP",
                            Name = "C-reactive protein",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "mg/L",
                            VersionId = new Guid("484a9d83-450f-243a-a1b0-3c79ba5f91cb")
                        },
                        new
                        {
                            Id = new Guid("546375f2-4f39-c231-8b8e-a46efbb6acf3"),
                            Code = "AMY",
                            Name = "Amylase",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "U/L",
                            VersionId = new Guid("a71a0277-2eec-d431-8f8b-3d7e1978da13")
                        },
                        new
                        {
                            Id = new Guid("51791662-a1f2-d234-9f64-c23759393d00"),
                            Code = "LIP",
                            Name = "Lipase",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "U/L",
                            VersionId = new Guid("e337150c-fd59-fb37-8292-cde548499632")
                        },
                        new
                        {
                            Id = new Guid("ef35a09f-3be8-883c-b5f0-b2168c7c8bea"),
                            Code = "CK",
                            Name = "Creatine kinase",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "U/L",
                            VersionId = new Guid("c9e9e984-504d-0b39-bd4a-ac839c43f4c9")
                        },
                        new
                        {
                            Id = new Guid("7bc96fea-213e-ee31-843b-f116d0f3f641"),
                            Code = "CKMB",
                            Name = "CK-MB",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "U/L",
                            VersionId = new Guid("604f2758-3001-e43f-8640-b44473160c6a")
                        },
                        new
                        {
                            Id = new Guid("28c86554-1361-3c3e-87cd-605eb5bfb8db"),
                            Code = "TROP",
                            Name = "Troponin",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "ng/mL",
                            VersionId = new Guid("b39d495a-6386-0430-843d-fc811577fbdb")
                        },
                        new
                        {
                            Id = new Guid("a15a8d42-ad7b-e83e-868b-b0e258521738"),
                            Code = "LDH",
                            Name = "LDH",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "U/L",
                            VersionId = new Guid("a4361561-1ad7-f830-a55e-3bfbadc9dacd")
                        },
                        new
                        {
                            Id = new Guid("88255879-5154-f03a-8119-11f91c3ee067"),
                            Code = "FE",
                            Name = "Iron",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "µg/dL",
                            VersionId = new Guid("fad150ff-0b97-5a3c-831c-0aca72777e13")
                        },
                        new
                        {
                            Id = new Guid("bdb8c042-766a-5a3f-8596-5715482e1c82"),
                            Code = "TIBC",
                            Name = "TIBC",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "µg/dL",
                            VersionId = new Guid("1bce1bf0-d137-a435-b3a7-8a4f88d2d1a3")
                        },
                        new
                        {
                            Id = new Guid("fd8d0eff-e4d8-8a31-b455-ab5a49606536"),
                            Code = "FERR",
                            Name = "Ferritin",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "ng/mL",
                            VersionId = new Guid("2d96bbbd-7b6d-c03d-814a-e5130b2f82a6")
                        },
                        new
                        {
                            Id = new Guid("80a3ed2f-36db-e13a-8a77-586478a277b1"),
                            Code = "TSH",
                            Name = "TSH",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "µIU/mL",
                            VersionId = new Guid("d36cc2ec-5ae1-e330-9ba3-3314beef2007")
                        },
                        new
                        {
                            Id = new Guid("774c0ad4-b205-2b33-98af-8c4353d5e339"),
                            Code = "T3",
                            Name = "T3",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "ng/mL",
                            VersionId = new Guid("e2e0566b-242a-193a-9f8c-9e5c3b4de588")
                        },
                        new
                        {
                            Id = new Guid("3845be79-afe4-0930-9aee-780a683b0edd"),
                            Code = "T4",
                            Name = "T4",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "µg/dL",
                            VersionId = new Guid("c4f25e99-cee7-323b-8418-9a84e244d1f7")
                        },
                        new
                        {
                            Id = new Guid("5fef9d6a-b9b5-3d38-9965-96236e8548ec"),
                            Code = "FT3",
                            Name = "Free T3",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "pg/mL",
                            VersionId = new Guid("d60b1902-536d-9533-af7c-e842e9ee8ad2")
                        },
                        new
                        {
                            Id = new Guid("cc438f6f-4fe1-b83a-991e-8d30266113d1"),
                            Code = "FT4",
                            Name = "Free T4",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "ng/dL",
                            VersionId = new Guid("4263d48c-40fd-293c-b0d1-ef2f5d654245")
                        },
                        new
                        {
                            Id = new Guid("9beb98bd-cc65-0c3e-857c-abe4d7965925"),
                            Code = "FSH",
                            Name = "FSH",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "mIU/mL",
                            VersionId = new Guid("cbe99369-8b18-fb3c-a1a4-44ab8176cdf3")
                        },
                        new
                        {
                            Id = new Guid("1b8dce56-6f4a-893a-b4e1-e74bc5d7e664"),
                            Code = "LH",
                            Name = "LH",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "mIU/mL",
                            VersionId = new Guid("bc4458b9-3faf-c130-bd18-ca3c80e6c766")
                        },
                        new
                        {
                            Id = new Guid("a0c0eb8b-be7e-143b-ae2e-b64c31a8aa9a"),
                            Code = "PRL",
                            Name = "Prolactin",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "ng/mL",
                            VersionId = new Guid("215ddfa7-0b41-3b38-a6c7-d71f2d3215d9")
                        },
                        new
                        {
                            Id = new Guid("fabdccdd-56dd-7830-864f-ad3000a2bb9f"),
                            Code = "E2",
                            Name = "Estradiol",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "pg/mL",
                            VersionId = new Guid("af276070-f2ce-b537-ae4b-a12250dc92e9")
                        },
                        new
                        {
                            Id = new Guid("60159352-c6b1-6238-a22b-a5c8880db8ad"),
                            Code = "PROG",
                            Name = "Progesterone",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "ng/mL",
                            VersionId = new Guid("53079185-9463-9534-ac95-d3ac43116fdb")
                        },
                        new
                        {
                            Id = new Guid("f4dfb235-1f88-1238-94af-91da000afa8c"),
                            Code = "TESTO",
                            Name = "Testosterone",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "ng/dL",
                            VersionId = new Guid("93d3c293-c5d6-cb33-a7e9-637d16605895")
                        },
                        new
                        {
                            Id = new Guid("1ccd3f31-00db-913f-a756-32095835b23b"),
                            Code = "AMH",
                            Name = "AMH",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "ng/mL",
                            VersionId = new Guid("15d834e1-c354-f631-a218-08ee23c246d1")
                        },
                        new
                        {
                            Id = new Guid("98ec21ce-54ac-de3d-ad1b-8490303cb056"),
                            Code = "BHCG",
                            Name = "Beta hCG",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "mIU/mL",
                            VersionId = new Guid("17c7f760-2c3b-153a-806e-e88ee4881e1e")
                        },
                        new
                        {
                            Id = new Guid("da6a3e4a-8d41-7d30-9645-a6184096c2c8"),
                            Code = "CORT",
                            Name = "Cortisol",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "µg/dL",
                            VersionId = new Guid("51800bbd-6a71-f132-bc75-876e3640a919")
                        },
                        new
                        {
                            Id = new Guid("96f6fdcb-aa91-593e-9b27-7db26e48b1a8"),
                            Code = "INS",
                            Name = "Insulin",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "µIU/mL",
                            VersionId = new Guid("835c5b4f-78f7-863a-ade3-c857c93243c6")
                        },
                        new
                        {
                            Id = new Guid("bcf03cd0-d33e-8132-9bd2-68879987de5e"),
                            Code = "VITD",
                            Name = "Vitamin D",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "ng/mL",
                            VersionId = new Guid("292ac652-9de3-443a-9502-44d1304e2fc9")
                        },
                        new
                        {
                            Id = new Guid("6fe6fba7-5957-d538-aa6d-123e68ee3a24"),
                            Code = "B12",
                            Name = "Vitamin B12",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "pg/mL",
                            VersionId = new Guid("9f247d17-9061-3432-8b10-c3e4af2f5188")
                        },
                        new
                        {
                            Id = new Guid("045860e7-4d4e-f93d-bbe7-4951b8a65a66"),
                            Code = "FOL",
                            Name = "Folate",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "ng/mL",
                            VersionId = new Guid("8f511cd6-3610-bf34-82e2-d42a318817f2")
                        },
                        new
                        {
                            Id = new Guid("388fa436-6b6c-3b32-a5f1-1bb1d5f1a41e"),
                            Code = "PTH",
                            Name = "PTH",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "pg/mL",
                            VersionId = new Guid("e1e2df33-7ebf-263c-8c22-6af9e522aa43")
                        },
                        new
                        {
                            Id = new Guid("6000db80-39ed-363e-afac-beb0a2075b5b"),
                            Code = "PSA",
                            Name = "PSA",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "ng/mL",
                            VersionId = new Guid("20e7dacb-4eea-c036-80e9-23e808d96522")
                        },
                        new
                        {
                            Id = new Guid("83ec2938-02bf-cf34-8c6b-7f8a3aaedc04"),
                            Code = "COLOR",
                            Name = "Color",
                            ResultType = "text",
                            Section = "Macroscopic",
                            SortOrder = 10,
                            VersionId = new Guid("8e1e8cb8-ddfd-9435-969f-50952c981b9a")
                        },
                        new
                        {
                            Id = new Guid("729826b9-bd3e-dd3f-bf76-0f1556d403ac"),
                            Code = "CONSIST",
                            Name = "Consistency",
                            ResultType = "text",
                            Section = "Macroscopic",
                            SortOrder = 20,
                            VersionId = new Guid("8e1e8cb8-ddfd-9435-969f-50952c981b9a")
                        },
                        new
                        {
                            Id = new Guid("a3643f48-7536-ff30-808b-3de6039775aa"),
                            Code = "MUCUS",
                            Name = "Mucus",
                            ResultType = "text",
                            Section = "Macroscopic",
                            SortOrder = 30,
                            VersionId = new Guid("8e1e8cb8-ddfd-9435-969f-50952c981b9a")
                        },
                        new
                        {
                            Id = new Guid("f91d6dba-e0de-d33c-94af-740e965067d9"),
                            Code = "BLOOD",
                            Name = "Blood",
                            ResultType = "text",
                            Section = "Macroscopic",
                            SortOrder = 40,
                            VersionId = new Guid("8e1e8cb8-ddfd-9435-969f-50952c981b9a")
                        },
                        new
                        {
                            Id = new Guid("6f620dbe-8eae-e93e-bd7d-24728f523be3"),
                            Code = "PUS",
                            Name = "Pus cells",
                            ResultType = "text",
                            Section = "Microscopic",
                            SortOrder = 50,
                            Unit = "/HPF",
                            VersionId = new Guid("8e1e8cb8-ddfd-9435-969f-50952c981b9a")
                        },
                        new
                        {
                            Id = new Guid("7fff20df-a4c0-3e36-ab13-5f4504456bcc"),
                            Code = "RBC",
                            Name = "RBC",
                            ResultType = "text",
                            Section = "Microscopic",
                            SortOrder = 60,
                            Unit = "/HPF",
                            VersionId = new Guid("8e1e8cb8-ddfd-9435-969f-50952c981b9a")
                        },
                        new
                        {
                            Id = new Guid("a2d70d08-a141-cb3a-bc7e-184ceb8eca33"),
                            Code = "OVA",
                            Name = "Ova",
                            ResultType = "text",
                            Section = "Microscopic",
                            SortOrder = 70,
                            VersionId = new Guid("8e1e8cb8-ddfd-9435-969f-50952c981b9a")
                        },
                        new
                        {
                            Id = new Guid("184bff4d-d8a3-1031-8cad-80fb3814d82b"),
                            Code = "CYSTS",
                            Name = "Cysts",
                            ResultType = "text",
                            Section = "Microscopic",
                            SortOrder = 80,
                            VersionId = new Guid("8e1e8cb8-ddfd-9435-969f-50952c981b9a")
                        },
                        new
                        {
                            Id = new Guid("5f2d1f22-49b0-6b31-afbd-8910817cbcf6"),
                            Code = "TROPH",
                            Name = "Trophozoites",
                            ResultType = "text",
                            Section = "Microscopic",
                            SortOrder = 90,
                            VersionId = new Guid("8e1e8cb8-ddfd-9435-969f-50952c981b9a")
                        },
                        new
                        {
                            Id = new Guid("18604e5e-e414-e63e-a2bb-1c3132279d11"),
                            Code = "FAT",
                            Name = "Fat",
                            ResultType = "text",
                            Section = "Microscopic",
                            SortOrder = 100,
                            VersionId = new Guid("8e1e8cb8-ddfd-9435-969f-50952c981b9a")
                        },
                        new
                        {
                            Id = new Guid("94525765-3de6-a33c-90c3-195320ed4c0f"),
                            Code = "STARCH",
                            Name = "Starch",
                            ResultType = "text",
                            Section = "Microscopic",
                            SortOrder = 110,
                            VersionId = new Guid("8e1e8cb8-ddfd-9435-969f-50952c981b9a")
                        },
                        new
                        {
                            Id = new Guid("d5a51c6d-c88f-c231-a62d-fbfae04cf26b"),
                            Code = "COLOR",
                            Name = "Color",
                            ResultType = "text",
                            Section = "Physical",
                            SortOrder = 10,
                            VersionId = new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c")
                        },
                        new
                        {
                            Id = new Guid("e0f6dea4-ef44-aa31-9e78-fcd0794420ae"),
                            Code = "APPEAR",
                            Name = "Appearance",
                            ResultType = "text",
                            Section = "Physical",
                            SortOrder = 20,
                            VersionId = new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c")
                        },
                        new
                        {
                            Id = new Guid("4f650a44-1915-e639-bc33-f494020225cc"),
                            Code = "SG",
                            Name = "Specific gravity",
                            ResultType = "numeric",
                            Section = "Physical",
                            SortOrder = 30,
                            VersionId = new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c")
                        },
                        new
                        {
                            Id = new Guid("bd4e94ef-7d97-9d38-861d-c322ff1fb7c3"),
                            Code = "PH",
                            Name = "pH",
                            ResultType = "numeric",
                            Section = "Chemical",
                            SortOrder = 40,
                            VersionId = new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c")
                        },
                        new
                        {
                            Id = new Guid("243aea18-a9d1-983d-b3e7-6ea5e2d895c9"),
                            Code = "PROT",
                            Name = "Protein",
                            ResultType = "text",
                            Section = "Chemical",
                            SortOrder = 50,
                            VersionId = new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c")
                        },
                        new
                        {
                            Id = new Guid("aa1967c1-ed42-6334-a259-b0b42c40a499"),
                            Code = "GLU",
                            Name = "Glucose",
                            ResultType = "text",
                            Section = "Chemical",
                            SortOrder = 60,
                            VersionId = new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c")
                        },
                        new
                        {
                            Id = new Guid("c3d45b08-c85f-8c32-b549-9d9af55470f6"),
                            Code = "KET",
                            Name = "Ketones",
                            ResultType = "text",
                            Section = "Chemical",
                            SortOrder = 70,
                            VersionId = new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c")
                        },
                        new
                        {
                            Id = new Guid("b7e1ff1b-6871-0134-85c4-31caf8f77244"),
                            Code = "BLOOD",
                            Name = "Blood",
                            ResultType = "text",
                            Section = "Chemical",
                            SortOrder = 80,
                            VersionId = new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c")
                        },
                        new
                        {
                            Id = new Guid("9bd7ad36-08a4-f53b-94bd-6f3ce52f2a25"),
                            Code = "BIL",
                            Name = "Bilirubin",
                            ResultType = "text",
                            Section = "Chemical",
                            SortOrder = 90,
                            VersionId = new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c")
                        },
                        new
                        {
                            Id = new Guid("3aa351ee-2289-1a3e-b0e0-3a7af046d758"),
                            Code = "NIT",
                            Name = "Nitrite",
                            ResultType = "text",
                            Section = "Chemical",
                            SortOrder = 100,
                            VersionId = new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c")
                        },
                        new
                        {
                            Id = new Guid("3d3b7f02-284a-d631-81a1-c4c20219de3c"),
                            Code = "PUS",
                            Name = "Pus cells",
                            ResultType = "text",
                            Section = "Microscopic",
                            SortOrder = 110,
                            Unit = "/HPF",
                            VersionId = new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c")
                        },
                        new
                        {
                            Id = new Guid("455088cc-8959-d33e-8e08-010b3d709469"),
                            Code = "RBC",
                            Name = "RBC",
                            ResultType = "text",
                            Section = "Microscopic",
                            SortOrder = 120,
                            Unit = "/HPF",
                            VersionId = new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c")
                        },
                        new
                        {
                            Id = new Guid("66c598b9-b425-5a3f-9ef6-5c099d58f012"),
                            Code = "EPI",
                            Name = "Epithelial cells",
                            ResultType = "text",
                            Section = "Microscopic",
                            SortOrder = 130,
                            Unit = "/HPF",
                            VersionId = new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c")
                        },
                        new
                        {
                            Id = new Guid("67a9aa81-3d57-493f-88b1-84b244c58a33"),
                            Code = "CASTS",
                            Name = "Casts",
                            ResultType = "text",
                            Section = "Microscopic",
                            SortOrder = 140,
                            VersionId = new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c")
                        },
                        new
                        {
                            Id = new Guid("fdc0a05a-c8e7-033e-a501-4d1269938e6d"),
                            Code = "CRYST",
                            Name = "Crystals",
                            ResultType = "text",
                            Section = "Microscopic",
                            SortOrder = 150,
                            VersionId = new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c")
                        },
                        new
                        {
                            Id = new Guid("dd731514-ad07-a138-bc14-d1d5b45e8156"),
                            Code = "BACT",
                            Name = "Bacteria",
                            ResultType = "text",
                            Section = "Microscopic",
                            SortOrder = 160,
                            VersionId = new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c")
                        },
                        new
                        {
                            Id = new Guid("fbe4e38f-70fc-8538-80b7-699cf97d791b"),
                            Choices = "Negative\nPositive",
                            Code = "OB",
                            Name = "Occult blood",
                            ResultType = "choice",
                            SortOrder = 10,
                            VersionId = new Guid("c718e3c4-3fc6-ef38-8296-e2b972539ef6")
                        },
                        new
                        {
                            Id = new Guid("49613a30-2d80-ff33-b633-bd1e5b48ff2f"),
                            Choices = "Negative\nPositive",
                            Code = "HPA",
                            Name = "H. pylori antigen",
                            ResultType = "choice",
                            SortOrder = 10,
                            VersionId = new Guid("dcbb468c-bf40-cf31-ad98-ca1bfca8cda3")
                        },
                        new
                        {
                            Id = new Guid("b2cb82e2-2615-0030-a668-933e47062ebb"),
                            Choices = "Negative\nPositive",
                            Code = "IGG",
                            Name = "Toxoplasma IgG",
                            ResultType = "choice",
                            SortOrder = 10,
                            VersionId = new Guid("428d352b-a1c1-c13d-abf1-80b55e0358e1")
                        },
                        new
                        {
                            Id = new Guid("bc19de4a-b1bf-693d-959d-40c09eab82ef"),
                            Choices = "Negative\nPositive",
                            Code = "IGM",
                            Name = "Toxoplasma IgM",
                            ResultType = "choice",
                            SortOrder = 20,
                            VersionId = new Guid("428d352b-a1c1-c13d-abf1-80b55e0358e1")
                        },
                        new
                        {
                            Id = new Guid("10034cd3-ea51-663a-b478-993f04c7f1b8"),
                            Code = "ORG",
                            Name = "Organism",
                            ResultType = "text",
                            SortOrder = 10,
                            VersionId = new Guid("7e31c999-0075-1f35-a2b4-79717453957a")
                        },
                        new
                        {
                            Id = new Guid("ee3851fd-1b24-473d-8f30-9fbdd9b3ab1f"),
                            Code = "STAGE",
                            Name = "Stage",
                            ResultType = "text",
                            SortOrder = 20,
                            VersionId = new Guid("7e31c999-0075-1f35-a2b4-79717453957a")
                        },
                        new
                        {
                            Id = new Guid("6373cb92-7e1f-a930-924d-fb0a373a98b7"),
                            Code = "COUNT",
                            Name = "Count",
                            ResultType = "text",
                            SortOrder = 30,
                            VersionId = new Guid("7e31c999-0075-1f35-a2b4-79717453957a")
                        },
                        new
                        {
                            Id = new Guid("4e631bd5-ddeb-db35-9859-e3af8f3d07c0"),
                            Code = "WBC",
                            Name = "WBC",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "×10³/µL",
                            VersionId = new Guid("6cf5a7ec-2e13-8535-9768-5ce1b1f9e33f")
                        },
                        new
                        {
                            Id = new Guid("788b0180-0c69-f638-a9aa-6641236ae387"),
                            Code = "RBC",
                            Name = "RBC",
                            ResultType = "numeric",
                            SortOrder = 20,
                            Unit = "×10⁶/µL",
                            VersionId = new Guid("6cf5a7ec-2e13-8535-9768-5ce1b1f9e33f")
                        },
                        new
                        {
                            Id = new Guid("0b7894ff-fafe-393d-9d09-3c0761446825"),
                            Code = "HGB",
                            Name = "Hemoglobin",
                            ResultType = "numeric",
                            SortOrder = 30,
                            Unit = "g/dL",
                            VersionId = new Guid("6cf5a7ec-2e13-8535-9768-5ce1b1f9e33f")
                        },
                        new
                        {
                            Id = new Guid("c0a8b734-8c9e-e330-b78a-f436151403a7"),
                            Code = "HCT",
                            Name = "Hematocrit (PCV)",
                            ResultType = "numeric",
                            SortOrder = 40,
                            Unit = "%",
                            VersionId = new Guid("6cf5a7ec-2e13-8535-9768-5ce1b1f9e33f")
                        },
                        new
                        {
                            Id = new Guid("6517c23a-1852-293d-955d-9ba56bb8f145"),
                            Code = "MCV",
                            Name = "MCV",
                            ResultType = "numeric",
                            SortOrder = 50,
                            Unit = "fL",
                            VersionId = new Guid("6cf5a7ec-2e13-8535-9768-5ce1b1f9e33f")
                        },
                        new
                        {
                            Id = new Guid("ae7884a9-9f2e-0e3f-958e-451d0093808f"),
                            Code = "MCH",
                            Name = "MCH",
                            ResultType = "numeric",
                            SortOrder = 60,
                            Unit = "pg",
                            VersionId = new Guid("6cf5a7ec-2e13-8535-9768-5ce1b1f9e33f")
                        },
                        new
                        {
                            Id = new Guid("e94c95c8-9d58-b831-932e-81dd73f62cb0"),
                            Code = "MCHC",
                            Name = "MCHC",
                            ResultType = "numeric",
                            SortOrder = 70,
                            Unit = "g/dL",
                            VersionId = new Guid("6cf5a7ec-2e13-8535-9768-5ce1b1f9e33f")
                        },
                        new
                        {
                            Id = new Guid("94ba2b86-6f85-db33-8f39-d6bbbcaaf09a"),
                            Code = "RDW-CV",
                            Name = "RDW-CV",
                            ResultType = "numeric",
                            SortOrder = 80,
                            Unit = "%",
                            VersionId = new Guid("6cf5a7ec-2e13-8535-9768-5ce1b1f9e33f")
                        },
                        new
                        {
                            Id = new Guid("0dc444b7-3bfb-9731-9465-d39f78490ea0"),
                            Code = "PLT",
                            Name = "Platelets",
                            ResultType = "numeric",
                            SortOrder = 90,
                            Unit = "×10³/µL",
                            VersionId = new Guid("6cf5a7ec-2e13-8535-9768-5ce1b1f9e33f")
                        },
                        new
                        {
                            Id = new Guid("ca2fa569-e4d1-9d32-bc96-9642c71e8341"),
                            Code = "MPV",
                            Name = "MPV",
                            ResultType = "numeric",
                            SortOrder = 100,
                            Unit = "fL",
                            VersionId = new Guid("6cf5a7ec-2e13-8535-9768-5ce1b1f9e33f")
                        },
                        new
                        {
                            Id = new Guid("20c14092-ba48-7438-8809-fcc8f97352b9"),
                            Code = "NEUT%",
                            Name = "Neutrophils",
                            ResultType = "numeric",
                            Section = "%",
                            SortOrder = 10,
                            Unit = "%",
                            VersionId = new Guid("0d1a4bce-abfd-2834-b422-5839d8a9340d")
                        },
                        new
                        {
                            Id = new Guid("179f895d-9354-a53d-8dbc-f7621ea22d2f"),
                            Code = "LYMPH%",
                            Name = "Lymphocytes",
                            ResultType = "numeric",
                            Section = "%",
                            SortOrder = 20,
                            Unit = "%",
                            VersionId = new Guid("0d1a4bce-abfd-2834-b422-5839d8a9340d")
                        },
                        new
                        {
                            Id = new Guid("9137409a-9e1c-153c-9c07-b090de3e1c65"),
                            Code = "MONO%",
                            Name = "Monocytes",
                            ResultType = "numeric",
                            Section = "%",
                            SortOrder = 30,
                            Unit = "%",
                            VersionId = new Guid("0d1a4bce-abfd-2834-b422-5839d8a9340d")
                        },
                        new
                        {
                            Id = new Guid("10a30a2a-036d-7138-9a02-544ff6460223"),
                            Code = "EOS%",
                            Name = "Eosinophils",
                            ResultType = "numeric",
                            Section = "%",
                            SortOrder = 40,
                            Unit = "%",
                            VersionId = new Guid("0d1a4bce-abfd-2834-b422-5839d8a9340d")
                        },
                        new
                        {
                            Id = new Guid("d3b2bb38-4cd7-133d-9370-af1bc49377cb"),
                            Code = "BASO%",
                            Name = "Basophils",
                            ResultType = "numeric",
                            Section = "%",
                            SortOrder = 50,
                            Unit = "%",
                            VersionId = new Guid("0d1a4bce-abfd-2834-b422-5839d8a9340d")
                        },
                        new
                        {
                            Id = new Guid("14b8ef4a-3c3a-5530-b4f0-738ecb25128e"),
                            Code = "NEUT#",
                            Name = "Neutrophils",
                            ResultType = "numeric",
                            Section = "#",
                            SortOrder = 60,
                            Unit = "×10³/µL",
                            VersionId = new Guid("0d1a4bce-abfd-2834-b422-5839d8a9340d")
                        },
                        new
                        {
                            Id = new Guid("10576082-4167-ec3a-b65d-3c06a6acc8cc"),
                            Code = "LYMPH#",
                            Name = "Lymphocytes",
                            ResultType = "numeric",
                            Section = "#",
                            SortOrder = 70,
                            Unit = "×10³/µL",
                            VersionId = new Guid("0d1a4bce-abfd-2834-b422-5839d8a9340d")
                        },
                        new
                        {
                            Id = new Guid("550479ce-cbd7-243b-9c52-a33b6e61e90a"),
                            Code = "MONO#",
                            Name = "Monocytes",
                            ResultType = "numeric",
                            Section = "#",
                            SortOrder = 80,
                            Unit = "×10³/µL",
                            VersionId = new Guid("0d1a4bce-abfd-2834-b422-5839d8a9340d")
                        },
                        new
                        {
                            Id = new Guid("3b170c39-3bec-f535-b1b7-b0f8449624d7"),
                            Code = "EOS#",
                            Name = "Eosinophils",
                            ResultType = "numeric",
                            Section = "#",
                            SortOrder = 90,
                            Unit = "×10³/µL",
                            VersionId = new Guid("0d1a4bce-abfd-2834-b422-5839d8a9340d")
                        },
                        new
                        {
                            Id = new Guid("1e56ec1e-3f63-1a3b-82b8-220abb673743"),
                            Code = "BASO#",
                            Name = "Basophils",
                            ResultType = "numeric",
                            Section = "#",
                            SortOrder = 100,
                            Unit = "×10³/µL",
                            VersionId = new Guid("0d1a4bce-abfd-2834-b422-5839d8a9340d")
                        },
                        new
                        {
                            Id = new Guid("cfca354e-ad3b-7a3f-83ed-b1099c5a1339"),
                            Code = "HGB",
                            Name = "Hemoglobin",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "g/dL",
                            VersionId = new Guid("7c927aa1-950d-c333-9e1f-6c27bf24ce06")
                        },
                        new
                        {
                            Id = new Guid("17a0beef-f378-1e3e-8f61-73cd140e4f44"),
                            Code = "HCT",
                            Name = "Hematocrit (PCV)",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "%",
                            VersionId = new Guid("6b2ea203-5eee-1b3e-8796-479055cf67eb")
                        },
                        new
                        {
                            Id = new Guid("33ec8c75-c546-da3d-82ba-91429d1f2876"),
                            Code = "PLT",
                            Name = "Platelets",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "×10³/µL",
                            VersionId = new Guid("f10cf57d-51d5-b53f-adf5-0a43c1af71fc")
                        },
                        new
                        {
                            Id = new Guid("e1e3bb40-b861-793c-a08e-45b36e1725e3"),
                            Code = "ESR",
                            Name = "ESR",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "mm/hr",
                            VersionId = new Guid("b555a04c-3ae0-2030-a52a-14c2cdc65c56")
                        },
                        new
                        {
                            Id = new Guid("98f4a4c7-8af8-eb3d-bab5-45546bd51e6a"),
                            Code = "RETIC",
                            Name = "Reticulocytes",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "%",
                            VersionId = new Guid("736e65d6-6230-7d31-a14c-7a99eb95c530")
                        },
                        new
                        {
                            Id = new Guid("7ce3b58f-32dc-3537-8d92-a9923f69dfe0"),
                            Code = "BF",
                            Name = "Blood film",
                            ResultType = "text",
                            SortOrder = 10,
                            VersionId = new Guid("2579f6fe-83c0-1c3a-89c2-c68287115406")
                        },
                        new
                        {
                            Id = new Guid("68cffa3e-e8e6-7933-a584-c2d2da84d012"),
                            Choices = "A\nB\nAB\nO",
                            Code = "ABO",
                            Name = "Blood group",
                            ResultType = "choice",
                            SortOrder = 10,
                            VersionId = new Guid("c4c359c5-d48f-5038-9f7f-d28732dbbb04")
                        },
                        new
                        {
                            Id = new Guid("425e78b8-7d52-1033-aa3d-fad704640b79"),
                            Choices = "Negative\nPositive",
                            Code = "RH",
                            Name = "Rh (D)",
                            ResultType = "choice",
                            SortOrder = 20,
                            VersionId = new Guid("c4c359c5-d48f-5038-9f7f-d28732dbbb04")
                        },
                        new
                        {
                            Id = new Guid("af4b722a-e066-453c-b584-0b797ef6e8f4"),
                            Code = "BT",
                            Name = "Bleeding time",
                            ResultType = "numeric",
                            SortOrder = 10,
                            Unit = "min",
                            VersionId = new Guid("a3fe7d7e-9250-7136-97d9-36fcd8a9796d")
                        },
                        new
                        {
                            Id = new Guid("da064a9d-1f10-5336-b374-1d9714dc9a0a"),
                            Code = "CT",
                            Name = "Clotting time",
                            ResultType = "numeric",
                            SortOrder = 20,
                            Unit = "min",
                            VersionId = new Guid("a3fe7d7e-9250-7136-97d9-36fcd8a9796d")
                        },
                        new
                        {
                            Id = new Guid("50e3d49c-55b8-c432-a62b-0f69e7f45bf5"),
                            Choices = "Negative\nPositive",
                            Code = "SICK",
                            Name = "Sickling test",
                            ResultType = "choice",
                            SortOrder = 10,
                            VersionId = new Guid("a3e84370-8149-a738-9f9b-e0f0cb31befa")
                        });
                });

            modelBuilder.Entity("Lab.Domain.TestDefinition", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset?>("ArchivedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("ArchivedBy")
                        .HasColumnType("uuid");

                    b.Property<string>("Code")
                        .IsRequired()
                        .HasMaxLength(30)
                        .HasColumnType("character varying(30)");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("DepartmentId")
                        .HasColumnType("uuid");

                    b.Property<bool>("IsActive")
                        .HasColumnType("boolean");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(150)
                        .HasColumnType("character varying(150)");

                    b.Property<decimal?>("Price")
                        .HasColumnType("numeric(18,2)");

                    b.Property<int>("SortOrder")
                        .HasColumnType("integer");

                    b.Property<string>("SpecimenType")
                        .HasMaxLength(80)
                        .HasColumnType("character varying(80)");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.HasIndex("Code")
                        .IsUnique();

                    b.HasIndex("DepartmentId");

                    b.ToTable("tests", null, t =>
                        {
                            t.HasCheckConstraint("ck_tests_price", "\"Price\" IS NULL OR \"Price\" >= 0");
                        });

                    b.HasData(
                        new
                        {
                            Id = new Guid("5f0b33e1-4553-4e37-9475-4f8ef3ff49d3"),
                            Code = "CHEM-GLU-F",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "Glucose (fasting)",
                            SortOrder = 10,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("a3bb1714-b387-1e30-87cb-61c0f67e684b"),
                            Code = "CHEM-GLU-R",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "Glucose (random)",
                            SortOrder = 20,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("c3e07c39-2d30-7d35-aba4-3be6ddacfb29"),
                            Code = "CHEM-GLU-PP",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "Glucose (2 h after meal)",
                            SortOrder = 30,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("b4e0a2b4-cf3b-2d39-b15e-337ffafc8cda"),
                            Code = "CHEM-HBA1C",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "HbA1c",
                            SortOrder = 40,
                            SpecimenType = "Whole blood (EDTA)",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("481c2c84-7b43-8c34-8205-6dba1ca51bb6"),
                            Code = "CHEM-UREA",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "Urea",
                            SortOrder = 50,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("31e97105-7315-aa36-bfaa-c0e9648db756"),
                            Code = "CHEM-CREA",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "Creatinine",
                            SortOrder = 60,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("c081b74c-66de-6b3d-b252-09b333741e2f"),
                            Code = "CHEM-UA",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "Uric acid",
                            SortOrder = 70,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("0bcb6803-13ab-7831-9833-0c0d832745d4"),
                            Code = "CHEM-NA",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "Sodium",
                            SortOrder = 80,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("00c4ebbb-13c7-b136-acb5-63082c68ffca"),
                            Code = "CHEM-K",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "Potassium",
                            SortOrder = 90,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("6aeb383d-965e-8134-9b80-578ee0ddaca6"),
                            Code = "CHEM-CL",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "Chloride",
                            SortOrder = 100,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("19d8ee57-c479-c431-8b60-16a033b542b1"),
                            Code = "CHEM-CA",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "Calcium",
                            SortOrder = 110,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("a0dd0272-39e5-3539-a515-6348cfeb796b"),
                            Code = "CHEM-PHOS",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "Phosphorus",
                            SortOrder = 120,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("0418778e-8312-0835-beb0-45085c694719"),
                            Code = "CHEM-MG",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "Magnesium",
                            SortOrder = 130,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("5225dc58-13d3-b336-9bbd-63c23dd6a2f8"),
                            Code = "CHEM-ALT",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "ALT",
                            SortOrder = 140,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("74fbeea8-56af-3c35-8f53-4505a351bbff"),
                            Code = "CHEM-AST",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "AST",
                            SortOrder = 150,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("df52522f-b2af-9933-8b14-d92799a7f11d"),
                            Code = "CHEM-ALP",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "Alkaline phosphatase",
                            SortOrder = 160,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("af570500-75e8-853c-8b02-c094d2f7271a"),
                            Code = "CHEM-GGT",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "GGT",
                            SortOrder = 170,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("e788e645-839c-ee3f-aa76-46617613f93f"),
                            Code = "CHEM-TBIL",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "Total bilirubin",
                            SortOrder = 180,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("99a56937-d4f8-cf3b-88c1-1bfd0440e27a"),
                            Code = "CHEM-DBIL",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "Direct bilirubin",
                            SortOrder = 190,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("369cb071-10f2-4d32-a52e-efee4a751ffa"),
                            Code = "CHEM-TP",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "Total protein",
                            SortOrder = 200,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("381fbe16-b307-dc3e-a43a-c92ade70a9fd"),
                            Code = "CHEM-ALB",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "Albumin",
                            SortOrder = 210,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("498e70d3-8db7-5033-9078-294e262d6cff"),
                            Code = "CHEM-CHOL",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "Cholesterol",
                            SortOrder = 220,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("02740388-abc4-293b-b725-2888d8eed964"),
                            Code = "CHEM-TG",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "Triglycerides",
                            SortOrder = 230,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("2f038e2a-e7e1-893b-93f0-daeb042dbac0"),
                            Code = "CHEM-HDL",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "HDL cholesterol",
                            SortOrder = 240,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("6f29f64c-425a-f23b-9503-56854115a3ca"),
                            Code = "CHEM-LDL",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "LDL cholesterol",
                            SortOrder = 250,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("8abccf55-e8f8-2932-929f-37a37763c9e6"),
                            Code = "CHEM-VLDL",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "VLDL cholesterol",
                            SortOrder = 260,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("aa0abc2b-fe5f-e939-ab48-d2024c6524c2"),
                            Code = "CHEM-CRP",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "C-reactive protein",
                            SortOrder = 270,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("81ea9a59-ccb1-aa37-b234-ed3b0c2e4773"),
                            Code = "CHEM-AMY",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "Amylase",
                            SortOrder = 280,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("d044cb1e-09ee-6139-a901-7c1494c1609c"),
                            Code = "CHEM-LIP",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "Lipase",
                            SortOrder = 290,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("beae7cd3-f19d-8136-908a-97dad6236da9"),
                            Code = "CHEM-CK",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "Creatine kinase",
                            SortOrder = 300,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("03c04b39-367f-1b32-8141-0b9db9d12287"),
                            Code = "CHEM-CKMB",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "CK-MB",
                            SortOrder = 310,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("cf0b3824-1b04-703c-87bd-acde882eb006"),
                            Code = "CHEM-TROP",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "Troponin",
                            SortOrder = 320,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("656858bc-70ef-1e34-842e-c177300ea56c"),
                            Code = "CHEM-LDH",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "LDH",
                            SortOrder = 330,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("1f67805b-1f9b-a03f-a247-461d7791f413"),
                            Code = "CHEM-FE",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "Iron",
                            SortOrder = 340,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("e7f5a352-db31-5b32-a20a-167b47cedb9d"),
                            Code = "CHEM-TIBC",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "TIBC",
                            SortOrder = 350,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("4dc6d5fb-1774-c03f-b40e-3f4fa53eefbb"),
                            Code = "CHEM-FERR",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"),
                            IsActive = true,
                            Name = "Ferritin",
                            SortOrder = 360,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("9409957a-b240-ce36-b730-a94e1b8a76b7"),
                            Code = "HORM-TSH",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("9e096034-887d-4130-a128-675b3940d737"),
                            IsActive = true,
                            Name = "TSH",
                            SortOrder = 370,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("a0ca91a1-a3a9-6b3e-aa3c-957179eb60db"),
                            Code = "HORM-T3",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("9e096034-887d-4130-a128-675b3940d737"),
                            IsActive = true,
                            Name = "T3",
                            SortOrder = 380,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("51f02e47-e55c-c83c-a203-1bfdd6c9cb25"),
                            Code = "HORM-T4",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("9e096034-887d-4130-a128-675b3940d737"),
                            IsActive = true,
                            Name = "T4",
                            SortOrder = 390,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("1c6ec3c5-4f7f-da34-9ca0-165df1369cec"),
                            Code = "HORM-FT3",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("9e096034-887d-4130-a128-675b3940d737"),
                            IsActive = true,
                            Name = "Free T3",
                            SortOrder = 400,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("5ee78e0f-efca-4b37-8ec7-69496a850467"),
                            Code = "HORM-FT4",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("9e096034-887d-4130-a128-675b3940d737"),
                            IsActive = true,
                            Name = "Free T4",
                            SortOrder = 410,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("0c34f28d-56fe-b335-afcf-626a33d9c5fd"),
                            Code = "HORM-FSH",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("9e096034-887d-4130-a128-675b3940d737"),
                            IsActive = true,
                            Name = "FSH",
                            SortOrder = 420,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("ffca4d16-c01a-653a-88be-d0e0b7cdc924"),
                            Code = "HORM-LH",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("9e096034-887d-4130-a128-675b3940d737"),
                            IsActive = true,
                            Name = "LH",
                            SortOrder = 430,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("ba9dca6a-5fbd-cb38-8118-dcf0505fcde3"),
                            Code = "HORM-PRL",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("9e096034-887d-4130-a128-675b3940d737"),
                            IsActive = true,
                            Name = "Prolactin",
                            SortOrder = 440,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("cd7c0062-dd25-ba3e-9a69-c35a3118fd40"),
                            Code = "HORM-E2",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("9e096034-887d-4130-a128-675b3940d737"),
                            IsActive = true,
                            Name = "Estradiol",
                            SortOrder = 450,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("63f49907-296c-bb3e-9984-966ad3fe4686"),
                            Code = "HORM-PROG",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("9e096034-887d-4130-a128-675b3940d737"),
                            IsActive = true,
                            Name = "Progesterone",
                            SortOrder = 460,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("b3d86518-d41f-d038-9080-7d1fee6b0747"),
                            Code = "HORM-TESTO",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("9e096034-887d-4130-a128-675b3940d737"),
                            IsActive = true,
                            Name = "Testosterone",
                            SortOrder = 470,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("caebfca6-bffd-6731-a6a9-eeddda72f151"),
                            Code = "HORM-AMH",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("9e096034-887d-4130-a128-675b3940d737"),
                            IsActive = true,
                            Name = "AMH",
                            SortOrder = 480,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("c78f452e-1d1a-6f3c-bc5d-53b6c35631e4"),
                            Code = "HORM-BHCG",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("9e096034-887d-4130-a128-675b3940d737"),
                            IsActive = true,
                            Name = "Beta hCG",
                            SortOrder = 490,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("f0e511fe-d7d8-5f38-b994-de534c153812"),
                            Code = "HORM-CORT",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("9e096034-887d-4130-a128-675b3940d737"),
                            IsActive = true,
                            Name = "Cortisol",
                            SortOrder = 500,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("f8b64074-29af-c139-a28b-f1ab62cb9694"),
                            Code = "HORM-INS",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("9e096034-887d-4130-a128-675b3940d737"),
                            IsActive = true,
                            Name = "Insulin",
                            SortOrder = 510,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("ec33bdcc-5997-d234-b42b-b91dcf28d22f"),
                            Code = "HORM-VITD",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("9e096034-887d-4130-a128-675b3940d737"),
                            IsActive = true,
                            Name = "Vitamin D",
                            SortOrder = 520,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("93cd399a-a5ce-ae32-893a-0f068418063a"),
                            Code = "HORM-B12",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("9e096034-887d-4130-a128-675b3940d737"),
                            IsActive = true,
                            Name = "Vitamin B12",
                            SortOrder = 530,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("288d0f3c-3763-eb39-89f1-9b93dce09d9f"),
                            Code = "HORM-FOL",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("9e096034-887d-4130-a128-675b3940d737"),
                            IsActive = true,
                            Name = "Folate",
                            SortOrder = 540,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("47301a77-3075-5339-bcc1-8d9b6c49c9f8"),
                            Code = "HORM-PTH",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("9e096034-887d-4130-a128-675b3940d737"),
                            IsActive = true,
                            Name = "PTH",
                            SortOrder = 550,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("766d0452-4e4b-8032-a70c-820eca08d24c"),
                            Code = "HORM-PSA",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("9e096034-887d-4130-a128-675b3940d737"),
                            IsActive = true,
                            Name = "PSA",
                            SortOrder = 560,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("123e04bb-1812-2d3f-b127-c7f7371712d0"),
                            Code = "PARA-GSE",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("0a06c485-b880-d53a-b130-4ae1a97b258d"),
                            IsActive = true,
                            Name = "Stool examination",
                            SortOrder = 570,
                            SpecimenType = "Stool",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("f42969af-c381-bb36-8d51-51bc7635f68d"),
                            Code = "PARA-GUE",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("0a06c485-b880-d53a-b130-4ae1a97b258d"),
                            IsActive = true,
                            Name = "Urine examination",
                            SortOrder = 580,
                            SpecimenType = "Urine",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("04a4046b-6eef-9936-8699-e1bdabfef07a"),
                            Code = "PARA-OB",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("0a06c485-b880-d53a-b130-4ae1a97b258d"),
                            IsActive = true,
                            Name = "Occult blood",
                            SortOrder = 590,
                            SpecimenType = "Stool",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("bb0b03f8-468e-693b-bc3e-527fbf6d6058"),
                            Code = "PARA-HPA",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("0a06c485-b880-d53a-b130-4ae1a97b258d"),
                            IsActive = true,
                            Name = "H. pylori antigen",
                            SortOrder = 600,
                            SpecimenType = "Stool",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("cc8dda9c-6f6f-2c3b-aa57-9d49d378892c"),
                            Code = "PARA-TOXO",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("0a06c485-b880-d53a-b130-4ae1a97b258d"),
                            IsActive = true,
                            Name = "Toxoplasma antibodies",
                            SortOrder = 610,
                            SpecimenType = "Serum",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("a6bc632a-c149-f935-8a4d-136c64dae520"),
                            Code = "PARA-OP",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("0a06c485-b880-d53a-b130-4ae1a97b258d"),
                            IsActive = true,
                            Name = "Ova and parasites",
                            SortOrder = 620,
                            SpecimenType = "Stool",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("d5073802-dbca-2531-a3c2-2463f1098a2b"),
                            Code = "HEMA-CBC",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("3d6bb930-1302-cf3c-8fef-2d8a506a40ab"),
                            IsActive = true,
                            Name = "Complete blood count",
                            SortOrder = 630,
                            SpecimenType = "Whole blood (EDTA)",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("5d0652e5-e798-9036-a855-0c1faba0e8d0"),
                            Code = "HEMA-DIFF",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("3d6bb930-1302-cf3c-8fef-2d8a506a40ab"),
                            IsActive = true,
                            Name = "Differential count",
                            SortOrder = 640,
                            SpecimenType = "Whole blood (EDTA)",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("f75ea2b1-9f03-3b33-b104-a454387d319a"),
                            Code = "HEMA-HGB",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("3d6bb930-1302-cf3c-8fef-2d8a506a40ab"),
                            IsActive = true,
                            Name = "Hemoglobin",
                            SortOrder = 650,
                            SpecimenType = "Whole blood (EDTA)",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("96602b96-f016-1331-89bd-5cdc6ea2587d"),
                            Code = "HEMA-HCT",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("3d6bb930-1302-cf3c-8fef-2d8a506a40ab"),
                            IsActive = true,
                            Name = "Hematocrit (PCV)",
                            SortOrder = 660,
                            SpecimenType = "Whole blood (EDTA)",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("63e5b0d0-9e00-b934-9c62-10f9e8e8eab0"),
                            Code = "HEMA-PLT",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("3d6bb930-1302-cf3c-8fef-2d8a506a40ab"),
                            IsActive = true,
                            Name = "Platelets",
                            SortOrder = 670,
                            SpecimenType = "Whole blood (EDTA)",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("068992ef-159d-d23f-b718-501eb12a531a"),
                            Code = "HEMA-ESR",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("3d6bb930-1302-cf3c-8fef-2d8a506a40ab"),
                            IsActive = true,
                            Name = "ESR",
                            SortOrder = 680,
                            SpecimenType = "Whole blood (EDTA)",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("944f57c2-b5ef-c535-b61b-c83a10487f0a"),
                            Code = "HEMA-RETIC",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("3d6bb930-1302-cf3c-8fef-2d8a506a40ab"),
                            IsActive = true,
                            Name = "Reticulocytes",
                            SortOrder = 690,
                            SpecimenType = "Whole blood (EDTA)",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("eb28ba17-cf2f-e238-b3da-bcf7547ff0ef"),
                            Code = "HEMA-BF",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("3d6bb930-1302-cf3c-8fef-2d8a506a40ab"),
                            IsActive = true,
                            Name = "Blood film",
                            SortOrder = 700,
                            SpecimenType = "Whole blood (EDTA)",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("8f660775-9eca-7832-bfe8-423e3bc9fea0"),
                            Code = "HEMA-ABO",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("3d6bb930-1302-cf3c-8fef-2d8a506a40ab"),
                            IsActive = true,
                            Name = "Blood group",
                            SortOrder = 710,
                            SpecimenType = "Whole blood (EDTA)",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("3fd464e0-e59c-de33-ac4a-e99f1e22bab1"),
                            Code = "HEMA-BT-CT",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("3d6bb930-1302-cf3c-8fef-2d8a506a40ab"),
                            IsActive = true,
                            Name = "Bleeding and clotting time",
                            SortOrder = 720,
                            SpecimenType = "Whole blood (EDTA)",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        },
                        new
                        {
                            Id = new Guid("b7423798-cbf1-7036-b06c-f6df6174d59a"),
                            Code = "HEMA-SICK",
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            DepartmentId = new Guid("3d6bb930-1302-cf3c-8fef-2d8a506a40ab"),
                            IsActive = true,
                            Name = "Sickling test",
                            SortOrder = 730,
                            SpecimenType = "Whole blood (EDTA)",
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0))
                        });
                });

            modelBuilder.Entity("Lab.Domain.TestPanel", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset?>("ArchivedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("ArchivedBy")
                        .HasColumnType("uuid");

                    b.Property<string>("Code")
                        .IsRequired()
                        .HasMaxLength(30)
                        .HasColumnType("character varying(30)");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<bool>("IsActive")
                        .HasColumnType("boolean");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(150)
                        .HasColumnType("character varying(150)");

                    b.Property<int>("SortOrder")
                        .HasColumnType("integer");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.HasIndex("Code")
                        .IsUnique();

                    b.ToTable("test_panels", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.TestPanelItem", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<Guid>("PanelId")
                        .HasColumnType("uuid");

                    b.Property<string>("TestCode")
                        .IsRequired()
                        .HasMaxLength(30)
                        .HasColumnType("character varying(30)");

                    b.Property<Guid>("TestId")
                        .HasColumnType("uuid");

                    b.Property<string>("TestName")
                        .IsRequired()
                        .HasMaxLength(150)
                        .HasColumnType("character varying(150)");

                    b.HasKey("Id");

                    b.HasIndex("TestId");

                    b.HasIndex("PanelId", "TestId")
                        .IsUnique();

                    b.ToTable("test_panel_items", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.TestVersion", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset?>("ApprovedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("ApprovedBy")
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("CreatedBy")
                        .HasColumnType("uuid");

                    b.Property<string>("Method")
                        .HasMaxLength(150)
                        .HasColumnType("character varying(150)");

                    b.Property<string>("Note")
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<DateTimeOffset?>("RetiredAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Status")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("character varying(10)");

                    b.Property<Guid>("TestId")
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.Property<int>("VersionNo")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    b.HasIndex("ApprovedBy");

                    b.HasIndex("CreatedBy");

                    b.HasIndex("TestId", "VersionNo")
                        .IsUnique();

                    b.HasIndex(new[] { "TestId" }, "IX_test_versions_one_approved")
                        .IsUnique()
                        .HasFilter("\"Status\" = 'approved'");

                    b.HasIndex(new[] { "TestId" }, "IX_test_versions_one_draft")
                        .IsUnique()
                        .HasFilter("\"Status\" = 'draft'");

                    b.ToTable("test_versions", null, t =>
                        {
                            t.HasCheckConstraint("ck_test_versions_approved", "\"Status\" = 'draft' OR (\"ApprovedBy\" IS NOT NULL AND \"ApprovedAt\" IS NOT NULL)");

                            t.HasCheckConstraint("ck_test_versions_status", "\"Status\" IN ('draft','approved','retired')");
                        });

                    b.HasData(
                        new
                        {
                            Id = new Guid("61362b59-aa9d-c830-a30f-e57576d546c5"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("5f0b33e1-4553-4e37-9475-4f8ef3ff49d3"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("da72f120-e1d1-1e32-984a-bdf992391b0d"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("a3bb1714-b387-1e30-87cb-61c0f67e684b"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("88271ee2-463a-da35-a5f7-0125fab6db51"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("c3e07c39-2d30-7d35-aba4-3be6ddacfb29"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("0c03771b-27d1-113d-8ae9-5af7ea8adfa7"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("b4e0a2b4-cf3b-2d39-b15e-337ffafc8cda"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("fb64a71c-5562-953d-9404-d310c5a1c3a0"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("481c2c84-7b43-8c34-8205-6dba1ca51bb6"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("193c2741-e28d-5633-927f-9b9622d0b64c"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("31e97105-7315-aa36-bfaa-c0e9648db756"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("20915375-a2d9-d73e-b267-44874d16ae32"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("c081b74c-66de-6b3d-b252-09b333741e2f"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("469761b3-f253-cb3d-b067-dc574a23fc04"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("0bcb6803-13ab-7831-9833-0c0d832745d4"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("46636a96-4a83-df31-97db-4aa73b96c78f"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("00c4ebbb-13c7-b136-acb5-63082c68ffca"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("56c10adb-a482-7e35-84d0-2a3cd991b1a9"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("6aeb383d-965e-8134-9b80-578ee0ddaca6"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("47771fc8-4944-0630-a579-1c8e4c832489"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("19d8ee57-c479-c431-8b60-16a033b542b1"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("4cd68111-f849-2430-8599-04284e0fa306"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("a0dd0272-39e5-3539-a515-6348cfeb796b"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("d26590c1-d101-f135-bbc8-e8bb0df15004"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("0418778e-8312-0835-beb0-45085c694719"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("d8c8b5db-4df4-5e33-93c2-94779a27866d"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("5225dc58-13d3-b336-9bbd-63c23dd6a2f8"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("7270f4a7-d81d-e733-a58d-73fecad5e536"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("74fbeea8-56af-3c35-8f53-4505a351bbff"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("ea2262eb-0428-a03c-9113-8a55574c1a26"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("df52522f-b2af-9933-8b14-d92799a7f11d"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("ffa0cf9b-3ad7-2e39-b90f-8c037efda8d3"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("af570500-75e8-853c-8b02-c094d2f7271a"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("dbf380c8-7b2f-463a-97f2-1a655ebc5077"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("e788e645-839c-ee3f-aa76-46617613f93f"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("e46d0245-70f8-2f3c-961c-d9ef9671a845"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("99a56937-d4f8-cf3b-88c1-1bfd0440e27a"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("d8f3fa44-9823-f936-b59e-72d45fd2e6e8"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("369cb071-10f2-4d32-a52e-efee4a751ffa"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("a31d05ce-f130-ef3d-b5fd-1f1b0b5639c6"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("381fbe16-b307-dc3e-a43a-c92ade70a9fd"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("8948a675-df52-5930-8744-10ceb4a1f7c3"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("498e70d3-8db7-5033-9078-294e262d6cff"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("d351bafa-1c13-2e30-973e-c535309b741f"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("02740388-abc4-293b-b725-2888d8eed964"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("76dc2f8b-264c-4c39-a32d-ec964245f887"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("2f038e2a-e7e1-893b-93f0-daeb042dbac0"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("a0d84098-3d06-b93d-b365-61301bfe514d"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("6f29f64c-425a-f23b-9503-56854115a3ca"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("e250e0fb-1046-7535-963b-482f996cdccc"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("8abccf55-e8f8-2932-929f-37a37763c9e6"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("484a9d83-450f-243a-a1b0-3c79ba5f91cb"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("aa0abc2b-fe5f-e939-ab48-d2024c6524c2"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("a71a0277-2eec-d431-8f8b-3d7e1978da13"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("81ea9a59-ccb1-aa37-b234-ed3b0c2e4773"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("e337150c-fd59-fb37-8292-cde548499632"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("d044cb1e-09ee-6139-a901-7c1494c1609c"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("c9e9e984-504d-0b39-bd4a-ac839c43f4c9"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("beae7cd3-f19d-8136-908a-97dad6236da9"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("604f2758-3001-e43f-8640-b44473160c6a"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("03c04b39-367f-1b32-8141-0b9db9d12287"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("b39d495a-6386-0430-843d-fc811577fbdb"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("cf0b3824-1b04-703c-87bd-acde882eb006"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("a4361561-1ad7-f830-a55e-3bfbadc9dacd"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("656858bc-70ef-1e34-842e-c177300ea56c"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("fad150ff-0b97-5a3c-831c-0aca72777e13"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("1f67805b-1f9b-a03f-a247-461d7791f413"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("1bce1bf0-d137-a435-b3a7-8a4f88d2d1a3"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("e7f5a352-db31-5b32-a20a-167b47cedb9d"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("2d96bbbd-7b6d-c03d-814a-e5130b2f82a6"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("4dc6d5fb-1774-c03f-b40e-3f4fa53eefbb"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("d36cc2ec-5ae1-e330-9ba3-3314beef2007"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("9409957a-b240-ce36-b730-a94e1b8a76b7"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("e2e0566b-242a-193a-9f8c-9e5c3b4de588"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("a0ca91a1-a3a9-6b3e-aa3c-957179eb60db"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("c4f25e99-cee7-323b-8418-9a84e244d1f7"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("51f02e47-e55c-c83c-a203-1bfdd6c9cb25"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("d60b1902-536d-9533-af7c-e842e9ee8ad2"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("1c6ec3c5-4f7f-da34-9ca0-165df1369cec"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("4263d48c-40fd-293c-b0d1-ef2f5d654245"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("5ee78e0f-efca-4b37-8ec7-69496a850467"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("cbe99369-8b18-fb3c-a1a4-44ab8176cdf3"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("0c34f28d-56fe-b335-afcf-626a33d9c5fd"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("bc4458b9-3faf-c130-bd18-ca3c80e6c766"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("ffca4d16-c01a-653a-88be-d0e0b7cdc924"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("215ddfa7-0b41-3b38-a6c7-d71f2d3215d9"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("ba9dca6a-5fbd-cb38-8118-dcf0505fcde3"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("af276070-f2ce-b537-ae4b-a12250dc92e9"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("cd7c0062-dd25-ba3e-9a69-c35a3118fd40"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("53079185-9463-9534-ac95-d3ac43116fdb"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("63f49907-296c-bb3e-9984-966ad3fe4686"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("93d3c293-c5d6-cb33-a7e9-637d16605895"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("b3d86518-d41f-d038-9080-7d1fee6b0747"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("15d834e1-c354-f631-a218-08ee23c246d1"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("caebfca6-bffd-6731-a6a9-eeddda72f151"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("17c7f760-2c3b-153a-806e-e88ee4881e1e"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("c78f452e-1d1a-6f3c-bc5d-53b6c35631e4"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("51800bbd-6a71-f132-bc75-876e3640a919"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("f0e511fe-d7d8-5f38-b994-de534c153812"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("835c5b4f-78f7-863a-ade3-c857c93243c6"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("f8b64074-29af-c139-a28b-f1ab62cb9694"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("292ac652-9de3-443a-9502-44d1304e2fc9"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("ec33bdcc-5997-d234-b42b-b91dcf28d22f"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("9f247d17-9061-3432-8b10-c3e4af2f5188"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("93cd399a-a5ce-ae32-893a-0f068418063a"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("8f511cd6-3610-bf34-82e2-d42a318817f2"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("288d0f3c-3763-eb39-89f1-9b93dce09d9f"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("e1e2df33-7ebf-263c-8c22-6af9e522aa43"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("47301a77-3075-5339-bcc1-8d9b6c49c9f8"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("20e7dacb-4eea-c036-80e9-23e808d96522"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("766d0452-4e4b-8032-a70c-820eca08d24c"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("8e1e8cb8-ddfd-9435-969f-50952c981b9a"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("123e04bb-1812-2d3f-b127-c7f7371712d0"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("f42969af-c381-bb36-8d51-51bc7635f68d"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("c718e3c4-3fc6-ef38-8296-e2b972539ef6"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("04a4046b-6eef-9936-8699-e1bdabfef07a"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("dcbb468c-bf40-cf31-ad98-ca1bfca8cda3"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("bb0b03f8-468e-693b-bc3e-527fbf6d6058"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("428d352b-a1c1-c13d-abf1-80b55e0358e1"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("cc8dda9c-6f6f-2c3b-aa57-9d49d378892c"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("7e31c999-0075-1f35-a2b4-79717453957a"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("a6bc632a-c149-f935-8a4d-136c64dae520"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("6cf5a7ec-2e13-8535-9768-5ce1b1f9e33f"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("d5073802-dbca-2531-a3c2-2463f1098a2b"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("0d1a4bce-abfd-2834-b422-5839d8a9340d"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("5d0652e5-e798-9036-a855-0c1faba0e8d0"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("7c927aa1-950d-c333-9e1f-6c27bf24ce06"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("f75ea2b1-9f03-3b33-b104-a454387d319a"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("6b2ea203-5eee-1b3e-8796-479055cf67eb"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("96602b96-f016-1331-89bd-5cdc6ea2587d"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("f10cf57d-51d5-b53f-adf5-0a43c1af71fc"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("63e5b0d0-9e00-b934-9c62-10f9e8e8eab0"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("b555a04c-3ae0-2030-a52a-14c2cdc65c56"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("068992ef-159d-d23f-b718-501eb12a531a"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("736e65d6-6230-7d31-a14c-7a99eb95c530"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("944f57c2-b5ef-c535-b61b-c83a10487f0a"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("2579f6fe-83c0-1c3a-89c2-c68287115406"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("eb28ba17-cf2f-e238-b3da-bcf7547ff0ef"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("c4c359c5-d48f-5038-9f7f-d28732dbbb04"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("8f660775-9eca-7832-bfe8-423e3bc9fea0"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("a3fe7d7e-9250-7136-97d9-36fcd8a9796d"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("3fd464e0-e59c-de33-ac4a-e99f1e22bab1"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        },
                        new
                        {
                            Id = new Guid("a3e84370-8149-a738-9f9b-e0f0cb31befa"),
                            CreatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            Status = "draft",
                            TestId = new Guid("b7423798-cbf1-7036-b06c-f6df6174d59a"),
                            UpdatedAt = new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                            VersionNo = 1
                        });
                });

            modelBuilder.Entity("Lab.Domain.User", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset?>("ArchivedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("ArchivedBy")
                        .HasColumnType("uuid");

                    b.Property<DateTimeOffset>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("DisplayName")
                        .IsRequired()
                        .HasMaxLength(120)
                        .HasColumnType("character varying(120)");

                    b.Property<int>("FailedLogins")
                        .HasColumnType("integer");

                    b.Property<bool>("IsActive")
                        .HasColumnType("boolean");

                    b.Property<DateTimeOffset?>("LastLoginAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTimeOffset?>("LockedUntil")
                        .HasColumnType("timestamp with time zone");

                    b.Property<bool>("MustChangePassword")
                        .HasColumnType("boolean");

                    b.Property<DateTimeOffset?>("PasswordChangedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("PasswordHash")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<DateTimeOffset>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Username")
                        .IsRequired()
                        .HasMaxLength(60)
                        .HasColumnType("character varying(60)");

                    b.Property<uint>("Version")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id");

                    b.HasIndex("Username")
                        .IsUnique();

                    b.ToTable("users", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.UserDepartment", b =>
                {
                    b.Property<Guid>("UserId")
                        .HasColumnType("uuid");

                    b.Property<Guid>("DepartmentId")
                        .HasColumnType("uuid");

                    b.HasKey("UserId", "DepartmentId");

                    b.ToTable("user_departments", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.UserRole", b =>
                {
                    b.Property<Guid>("UserId")
                        .HasColumnType("uuid");

                    b.Property<Guid>("RoleId")
                        .HasColumnType("uuid");

                    b.HasKey("UserId", "RoleId");

                    b.HasIndex("RoleId");

                    b.ToTable("user_roles", (string)null);
                });

            modelBuilder.Entity("Lab.Domain.AuditEvent", b =>
                {
                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("ActorUserId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Lab.Domain.BackupRecord", b =>
                {
                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("RestoreTestedBy")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("StartedBy")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Lab.Domain.BackupSettings", b =>
                {
                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("UpdatedBy")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Lab.Domain.CashMovement", b =>
                {
                    b.HasOne("Lab.Domain.CashSession", null)
                        .WithMany()
                        .HasForeignKey("CashSessionId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.CashSession", b =>
                {
                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("CashierId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.CriticalCall", b =>
                {
                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("RecordedBy")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.ResultVersion", null)
                        .WithMany()
                        .HasForeignKey("ResultVersionId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.DiscountRequest", b =>
                {
                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("DecidedBy")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lab.Domain.Invoice", null)
                        .WithMany()
                        .HasForeignKey("InvoiceId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("RequestedBy")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.Expense", b =>
                {
                    b.HasOne("Lab.Domain.CashSession", null)
                        .WithMany()
                        .HasForeignKey("CashSessionId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lab.Domain.ExpenseCategory", null)
                        .WithMany()
                        .HasForeignKey("CategoryId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("RecordedBy")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.FinancePeriodLock", b =>
                {
                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("LockedBy")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.GoodsReceipt", b =>
                {
                    b.HasOne("Lab.Domain.PurchaseOrder", null)
                        .WithMany()
                        .HasForeignKey("PurchaseOrderId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("ReceivedBy")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.Supplier", null)
                        .WithMany()
                        .HasForeignKey("SupplierId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.GoodsReceiptLine", b =>
                {
                    b.HasOne("Lab.Domain.GoodsReceipt", null)
                        .WithMany("Lines")
                        .HasForeignKey("GoodsReceiptId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.InventoryItem", null)
                        .WithMany()
                        .HasForeignKey("ItemId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.InventoryLot", null)
                        .WithMany()
                        .HasForeignKey("LotId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.PurchaseOrderLine", null)
                        .WithMany()
                        .HasForeignKey("PurchaseOrderLineId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.IdempotentRequest", b =>
                {
                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.Instrument", b =>
                {
                    b.HasOne("Lab.Domain.Department", null)
                        .WithMany()
                        .HasForeignKey("DepartmentId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.InstrumentMessage", b =>
                {
                    b.HasOne("Lab.Domain.Instrument", null)
                        .WithMany()
                        .HasForeignKey("InstrumentId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.OrderItem", null)
                        .WithMany()
                        .HasForeignKey("OrderItemId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("ReceivedBy")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.Interpretation", b =>
                {
                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("CreatedBy")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("UpdatedBy")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.InventoryItem", b =>
                {
                    b.HasOne("Lab.Domain.Department", null)
                        .WithMany()
                        .HasForeignKey("DepartmentId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Lab.Domain.InventoryLot", b =>
                {
                    b.HasOne("Lab.Domain.InventoryItem", null)
                        .WithMany()
                        .HasForeignKey("ItemId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("RejectedBy")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Lab.Domain.Invoice", b =>
                {
                    b.HasOne("Lab.Domain.Order", null)
                        .WithMany()
                        .HasForeignKey("OrderId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.Patient", null)
                        .WithMany()
                        .HasForeignKey("PatientId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.InvoiceLine", b =>
                {
                    b.HasOne("Lab.Domain.Department", null)
                        .WithMany()
                        .HasForeignKey("DepartmentId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.Invoice", null)
                        .WithMany("Lines")
                        .HasForeignKey("InvoiceId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.OrderItem", null)
                        .WithMany()
                        .HasForeignKey("OrderItemId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.JournalEntry", b =>
                {
                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("CreatedBy")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Lab.Domain.JournalLine", b =>
                {
                    b.HasOne("Lab.Domain.Account", null)
                        .WithMany()
                        .HasForeignKey("AccountCode")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.Department", null)
                        .WithMany()
                        .HasForeignKey("DepartmentId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lab.Domain.JournalEntry", null)
                        .WithMany("Lines")
                        .HasForeignKey("EntryId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.LabResult", b =>
                {
                    b.HasOne("Lab.Domain.Department", null)
                        .WithMany()
                        .HasForeignKey("DepartmentId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.Order", null)
                        .WithMany()
                        .HasForeignKey("OrderId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.OrderItem", null)
                        .WithMany()
                        .HasForeignKey("OrderItemId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.LicenseRecord", b =>
                {
                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("ActivatedBy")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.MaintenanceEvent", b =>
                {
                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("By")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.Instrument", null)
                        .WithMany()
                        .HasForeignKey("InstrumentId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.Order", b =>
                {
                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("CancelledBy")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("CreatedBy")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lab.Domain.ReferringDoctor", null)
                        .WithMany()
                        .HasForeignKey("DoctorId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lab.Domain.Patient", null)
                        .WithMany()
                        .HasForeignKey("PatientId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.OrderItem", b =>
                {
                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("CancelledBy")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lab.Domain.Department", null)
                        .WithMany()
                        .HasForeignKey("DepartmentId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.Order", null)
                        .WithMany("Items")
                        .HasForeignKey("OrderId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.TestPanel", null)
                        .WithMany()
                        .HasForeignKey("PanelId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lab.Domain.TestDefinition", null)
                        .WithMany()
                        .HasForeignKey("TestId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.Patient", b =>
                {
                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("CreatedBy")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Lab.Domain.Payment", b =>
                {
                    b.HasOne("Lab.Domain.CashSession", null)
                        .WithMany()
                        .HasForeignKey("CashSessionId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.Invoice", null)
                        .WithMany()
                        .HasForeignKey("InvoiceId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("ReceivedBy")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.PurchaseOrder", b =>
                {
                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("CancelledBy")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("CreatedBy")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.Supplier", null)
                        .WithMany()
                        .HasForeignKey("SupplierId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.PurchaseOrderLine", b =>
                {
                    b.HasOne("Lab.Domain.InventoryItem", null)
                        .WithMany()
                        .HasForeignKey("ItemId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.PurchaseOrder", null)
                        .WithMany("Lines")
                        .HasForeignKey("PurchaseOrderId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.QcControl", b =>
                {
                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("CreatedBy")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.Department", null)
                        .WithMany()
                        .HasForeignKey("DepartmentId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.Instrument", null)
                        .WithMany()
                        .HasForeignKey("InstrumentId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lab.Domain.TestDefinition", null)
                        .WithMany()
                        .HasForeignKey("TestId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.QcRun", b =>
                {
                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("ActionBy")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("By")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.QcControl", null)
                        .WithMany()
                        .HasForeignKey("ControlId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.TestDefinition", null)
                        .WithMany()
                        .HasForeignKey("TestId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.ReceiptPrint", b =>
                {
                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("By")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.Payment", null)
                        .WithMany()
                        .HasForeignKey("PaymentId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.ReferenceRule", b =>
                {
                    b.HasOne("Lab.Domain.TestComponent", null)
                        .WithMany("Rules")
                        .HasForeignKey("ComponentId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.Refund", b =>
                {
                    b.HasOne("Lab.Domain.CashSession", null)
                        .WithMany()
                        .HasForeignKey("CashSessionId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("DecidedBy")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lab.Domain.Invoice", null)
                        .WithMany()
                        .HasForeignKey("InvoiceId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("PaidBy")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("RequestedBy")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.ReportFile", b =>
                {
                    b.HasOne("Lab.Domain.ReportVersion", null)
                        .WithOne()
                        .HasForeignKey("Lab.Domain.ReportFile", "ReportVersionId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.ReportOutput", b =>
                {
                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("By")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.ReportVersion", null)
                        .WithMany()
                        .HasForeignKey("ReportVersionId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.ReportTemplate", b =>
                {
                    b.HasOne("Lab.Domain.Department", null)
                        .WithMany()
                        .HasForeignKey("DepartmentId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("SavedBy")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.ReportVersion", b =>
                {
                    b.HasOne("Lab.Domain.Department", null)
                        .WithMany()
                        .HasForeignKey("DepartmentId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("IssuedBy")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.Order", null)
                        .WithMany()
                        .HasForeignKey("OrderId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.ReportVersion", null)
                        .WithMany()
                        .HasForeignKey("SupersedesId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lab.Domain.ReportTemplate", null)
                        .WithMany()
                        .HasForeignKey("TemplateId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Lab.Domain.ResultValue", b =>
                {
                    b.HasOne("Lab.Domain.TestComponent", null)
                        .WithMany()
                        .HasForeignKey("ComponentId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.ResultVersion", null)
                        .WithMany("Values")
                        .HasForeignKey("ResultVersionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.ResultVersion", b =>
                {
                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("EnteredBy")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.Interpretation", null)
                        .WithMany()
                        .HasForeignKey("InterpretationId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("QcOverrideBy")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("ReleasedBy")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lab.Domain.LabResult", null)
                        .WithMany("Versions")
                        .HasForeignKey("ResultId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("ReturnedBy")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lab.Domain.Specimen", null)
                        .WithMany()
                        .HasForeignKey("SpecimenId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.TestVersion", null)
                        .WithMany()
                        .HasForeignKey("TestVersionId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.RolePermission", b =>
                {
                    b.HasOne("Lab.Domain.Role", null)
                        .WithMany("Permissions")
                        .HasForeignKey("RoleId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.Session", b =>
                {
                    b.HasOne("Lab.Domain.User", "User")
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("User");
                });

            modelBuilder.Entity("Lab.Domain.Specimen", b =>
                {
                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("CollectedBy")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.Order", null)
                        .WithMany()
                        .HasForeignKey("OrderId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("ReceivedBy")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lab.Domain.Specimen", null)
                        .WithMany()
                        .HasForeignKey("RecollectOfId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("RejectedBy")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Lab.Domain.SpecimenEvent", b =>
                {
                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("By")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.Specimen", null)
                        .WithMany()
                        .HasForeignKey("SpecimenId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.SpecimenItem", b =>
                {
                    b.HasOne("Lab.Domain.OrderItem", null)
                        .WithMany()
                        .HasForeignKey("OrderItemId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.Specimen", null)
                        .WithMany()
                        .HasForeignKey("SpecimenId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.StockIssue", b =>
                {
                    b.HasOne("Lab.Domain.Department", null)
                        .WithMany()
                        .HasForeignKey("DepartmentId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("IssuedBy")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.InventoryItem", null)
                        .WithMany()
                        .HasForeignKey("ItemId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.StockMovement", b =>
                {
                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("By")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.Department", null)
                        .WithMany()
                        .HasForeignKey("DepartmentId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lab.Domain.InventoryItem", null)
                        .WithMany()
                        .HasForeignKey("ItemId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.InventoryLot", null)
                        .WithMany()
                        .HasForeignKey("LotId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.SupplierPayment", b =>
                {
                    b.HasOne("Lab.Domain.CashSession", null)
                        .WithMany()
                        .HasForeignKey("CashSessionId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("PaidBy")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Lab.Domain.Supplier", null)
                        .WithMany()
                        .HasForeignKey("SupplierId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.TestComponent", b =>
                {
                    b.HasOne("Lab.Domain.TestVersion", null)
                        .WithMany("Components")
                        .HasForeignKey("VersionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.TestDefinition", b =>
                {
                    b.HasOne("Lab.Domain.Department", null)
                        .WithMany()
                        .HasForeignKey("DepartmentId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.TestPanelItem", b =>
                {
                    b.HasOne("Lab.Domain.TestPanel", null)
                        .WithMany("Items")
                        .HasForeignKey("PanelId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Lab.Domain.TestDefinition", null)
                        .WithMany()
                        .HasForeignKey("TestId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.TestVersion", b =>
                {
                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("ApprovedBy")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lab.Domain.User", null)
                        .WithMany()
                        .HasForeignKey("CreatedBy")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Lab.Domain.TestDefinition", null)
                        .WithMany()
                        .HasForeignKey("TestId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.UserDepartment", b =>
                {
                    b.HasOne("Lab.Domain.User", null)
                        .WithMany("Departments")
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("Lab.Domain.UserRole", b =>
                {
                    b.HasOne("Lab.Domain.Role", "Role")
                        .WithMany()
                        .HasForeignKey("RoleId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Lab.Domain.User", null)
                        .WithMany("Roles")
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Role");
                });

            modelBuilder.Entity("Lab.Domain.GoodsReceipt", b =>
                {
                    b.Navigation("Lines");
                });

            modelBuilder.Entity("Lab.Domain.Invoice", b =>
                {
                    b.Navigation("Lines");
                });

            modelBuilder.Entity("Lab.Domain.JournalEntry", b =>
                {
                    b.Navigation("Lines");
                });

            modelBuilder.Entity("Lab.Domain.LabResult", b =>
                {
                    b.Navigation("Versions");
                });

            modelBuilder.Entity("Lab.Domain.Order", b =>
                {
                    b.Navigation("Items");
                });

            modelBuilder.Entity("Lab.Domain.PurchaseOrder", b =>
                {
                    b.Navigation("Lines");
                });

            modelBuilder.Entity("Lab.Domain.ResultVersion", b =>
                {
                    b.Navigation("Values");
                });

            modelBuilder.Entity("Lab.Domain.Role", b =>
                {
                    b.Navigation("Permissions");
                });

            modelBuilder.Entity("Lab.Domain.TestComponent", b =>
                {
                    b.Navigation("Rules");
                });

            modelBuilder.Entity("Lab.Domain.TestPanel", b =>
                {
                    b.Navigation("Items");
                });

            modelBuilder.Entity("Lab.Domain.TestVersion", b =>
                {
                    b.Navigation("Components");
                });

            modelBuilder.Entity("Lab.Domain.User", b =>
                {
                    b.Navigation("Departments");

                    b.Navigation("Roles");
                });
#pragma warning restore 612, 618
        }
    }
}
