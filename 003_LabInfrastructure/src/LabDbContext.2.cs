namespace Lab.Infrastructure;

using System;
using System.Threading;
using System.Threading.Tasks;
using Lab.Application;
using Lab.Domain;

using Microsoft.EntityFrameworkCore;

/// <summary>
/// EF Core context on PostgreSQL. Conventions follow the schema contract:
/// snake_case tables, timestamps managed here, and an append-only audit log.
/// </summary>
public sealed partial class LabDbContext : DbContext
{
    private static readonly DateTimeOffset SeedTime = new(2026, 12, 7, 0, 0, 0, TimeSpan.Zero);

    // ------------------------------------------------------------ quality (C11)

    /// <summary>
    /// Quality tables: instruments — their maintenance events — QC controls per
    /// test — QC runs — inbound instrument result messages.
    /// </summary>
    private static void ConfigureQuality(ModelBuilder b)
    {
        b.Entity<Instrument>(e =>
        {
            e.ToTable("instruments");
            e.HasIndex(x => x.Code).IsUnique();
            e.HasIndex(x => x.DepartmentId);
            e.Property(x => x.Code).HasMaxLength(30).IsRequired();
            e.Property(x => x.Name).HasMaxLength(150).IsRequired();
            e.Property(x => x.Kind).HasMaxLength(12).IsRequired();
            e.Property(x => x.Model).HasMaxLength(100);
            e.Property(x => x.SerialNo).HasMaxLength(60);
            // With Restrict, a parent row cannot be deleted while anything still refers to it.
            e.HasOne<Department>().WithMany().HasForeignKey(x => x.DepartmentId).OnDelete(DeleteBehavior.Restrict);
            // The quotes keep PostgreSQL from folding the name to lower case, so it must match the
            // column name exactly.
            e.ToTable(t => t.HasCheckConstraint("ck_instruments_kind", "\"Kind\" IN ('analyzer','simulator')"));
        });

        b.Entity<MaintenanceEvent>(e =>
        {
            e.ToTable("maintenance_events");
            // the expected filter: events of one instrument, newest first
            e.HasIndex(x => new { x.InstrumentId, x.At });
            e.Property(x => x.Kind).HasMaxLength(12).IsRequired();
            e.Property(x => x.Description).HasMaxLength(1000).IsRequired();
            e.HasOne<Instrument>().WithMany().HasForeignKey(x => x.InstrumentId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.By).OnDelete(DeleteBehavior.Restrict);
            e.ToTable(t => t.HasCheckConstraint("ck_maintenance_events_kind",
                "\"Kind\" IN ('maintenance','calibration','repair','other')"));
        });

        b.Entity<QcControl>(e =>
        {
            e.ToTable("qc_controls");
            e.HasIndex(x => new { x.TestId, x.IsActive });
            // A control is one row per test, component, material, level and lot, so a new lot
            // needs a new row.
            e.HasIndex(x => new { x.TestId, x.ComponentCode, x.Material, x.Level, x.LotNo }).IsUnique();
            e.Property(x => x.ComponentCode).HasMaxLength(30).IsRequired();
            e.Property(x => x.Material).HasMaxLength(120).IsRequired();
            e.Property(x => x.Level).HasMaxLength(30).IsRequired();
            e.Property(x => x.LotNo).HasMaxLength(50).IsRequired();
            e.Property(x => x.Unit).HasMaxLength(30);
            // numeric(18,6) allows 12 digits before the point and 6 after; extra decimals are
            // rounded on save.
            e.Property(x => x.Low).HasColumnType("numeric(18,6)");
            e.Property(x => x.High).HasColumnType("numeric(18,6)");
            e.HasOne<TestDefinition>().WithMany().HasForeignKey(x => x.TestId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<Department>().WithMany().HasForeignKey(x => x.DepartmentId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<Instrument>().WithMany().HasForeignKey(x => x.InstrumentId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.CreatedBy).OnDelete(DeleteBehavior.Restrict);
            // The bounds must differ, so Low = High is rejected; a NULL bound still passes,
            // because a CHECK rejects only false.
            e.ToTable(t => t.HasCheckConstraint("ck_qc_controls_range", "\"Low\" < \"High\""));
        });

        b.Entity<QcRun>(e =>
        {
            e.ToTable("qc_runs");
            e.HasKey(x => x.Id);
            // The database always generates the id, and an explicit value on insert is refused.
            e.Property(x => x.Id).UseIdentityAlwaysColumn();
            e.HasIndex(x => new { x.TestId, x.Day });
            e.HasIndex(x => new { x.ControlId, x.Day });
            e.Property(x => x.Value).HasColumnType("numeric(18,6)");
            e.Property(x => x.Note).HasMaxLength(300);
            e.Property(x => x.CorrectiveAction).HasMaxLength(1000);
            e.HasOne<QcControl>().WithMany().HasForeignKey(x => x.ControlId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<TestDefinition>().WithMany().HasForeignKey(x => x.TestId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.By).OnDelete(DeleteBehavior.Restrict);
            // Two separate user keys: one for who ran the control, one for who recorded the
            // action.
            e.HasOne<User>().WithMany().HasForeignKey(x => x.ActionBy).OnDelete(DeleteBehavior.Restrict);
            e.ToTable(t =>
            {
                // the action is recorded whole or not at all, and only against a failure
                t.HasCheckConstraint("ck_qc_runs_action",
                    "(\"CorrectiveAction\" IS NULL) = (\"ActionBy\" IS NULL) AND (\"ActionBy\" IS NULL) = (\"ActionAt\" IS NULL)");
                // A passing run cannot carry a corrective action.
                t.HasCheckConstraint("ck_qc_runs_action_on_failure",
                    "\"CorrectiveAction\" IS NULL OR NOT \"Pass\"");
            });
        });

        // --------------------------------------------- instrument messages (C21)

        // Inbound result messages: either matched to an order item, or
        // quarantined with the problem that kept them from being applied.
        b.Entity<InstrumentMessage>(e =>
        {
            e.ToTable("instrument_messages");
            e.HasKey(x => x.Id);
            e.Property(x => x.Id).UseIdentityAlwaysColumn();
            // the dedupe contract: one message id is one message, per instrument
            e.HasIndex(x => new { x.InstrumentId, x.MessageId }).IsUnique();
            e.HasIndex(x => new { x.Status, x.ReceivedAt });
            e.Property(x => x.MessageId).HasMaxLength(64).IsRequired();
            e.Property(x => x.Raw).HasMaxLength(4000).IsRequired();
            e.Property(x => x.SpecimenNo).HasMaxLength(30);
            e.Property(x => x.TestCode).HasMaxLength(30);
            e.Property(x => x.ValueText).HasMaxLength(60);
            e.Property(x => x.Status).HasMaxLength(12).IsRequired();
            e.Property(x => x.Problem).HasMaxLength(40);
            e.HasOne<Instrument>().WithMany().HasForeignKey(x => x.InstrumentId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<OrderItem>().WithMany().HasForeignKey(x => x.OrderItemId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.ReceivedBy).OnDelete(DeleteBehavior.Restrict);
            e.ToTable(t =>
            {
                t.HasCheckConstraint("ck_instrument_messages_status", "\"Status\" IN ('matched','quarantined')");
                // A matched message needs an order item and no problem; a quarantined one needs a
                // problem and no order item.
                t.HasCheckConstraint("ck_instrument_messages_match",
                    "(\"Status\" = 'matched' AND \"OrderItemId\" IS NOT NULL AND \"Problem\" IS NULL)"
                    + " OR (\"Status\" = 'quarantined' AND \"OrderItemId\" IS NULL AND \"Problem\" IS NOT NULL)");
            });
        });
    }

    // ------------------------------------------------------------------ saving

    /// <summary>
    /// Stamps creation and update times, and rejects any change to or deletion
    /// of an audit event.
    /// </summary>
    public override Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        // One clock reading per save, so every row stamped in this save carries the same time.
        var now = cby.UtcNow;
        foreach (var entry in ChangeTracker.Entries<Entity>())
        {
            if (entry.State == EntityState.Added)
            {
                // A new row starts with equal creation and update times.
                entry.Entity.CreatedAt = entry.Entity.UpdatedAt = now;
            }
            else if (entry.State == EntityState.Modified)
            {
                entry.Entity.UpdatedAt = now;
            }
        }

        // The throw comes before the base save, so a rejected audit change writes nothing to the
        // database.
        foreach (var entry in ChangeTracker.Entries<AuditEvent>())
        {
            if (entry.State is EntityState.Deleted or EntityState.Modified)
            {
                throw new InvalidOperationException("Audit events can only be added, never changed or deleted.");
            }
        }

        return base.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// SaveChanges() with no arguments also ends here, so no synchronous path skips the stamping or
    /// the audit guard.
    /// </summary>
    public override int SaveChanges(bool acceptAllChangesOnSuccess) =>
        throw new NotSupportedException("Use SaveChangesAsync, which stamps times and guards the audit log.");
}
