/*
 * Reads and edits the laboratory's single settings row, its images stored one per kind, and two
 * owner-only switches. Every write path passes the same context to Audit.Add before calling
 * SaveChangesAsync. UpdateAsync and SetImageAsync validate their input before touching the
 * database, so a rejected request reads and writes nothing. Every settings lookup filters on
 * LaboratorySettings.SingletonId. UpdateAsync, SetLiveAsync and SetSimpleModeAsync finish with a
 * fresh GetAsync read, so callers see the stored Version and image list.
 */
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Lab.Application;
using Lab.Application.Laboratory;
using Lab.Domain;
using Lab.Infrastructure;
using Lab.Infrastructure.Security;
using Microsoft.EntityFrameworkCore;

namespace Lab.Infrastructure.Laboratory;

// The laboratory identity: the single settings row and its stored images.
// GetAsync's configured flag tells whether the settings row exists yet.
//
// Validation rules:
//   phone    ^[0-9+()\-\s٠-٩]{5,60}$
//   email    RFC-lite, no whitespace, a dot in the domain
//   language one of ku | ar | en
public sealed partial class LaboratoryService
{
    private LabDbContext db;
    private IClock clock;

    public LaboratoryService(LabDbContext db, IClock clock)
    {
        this.db = db;
        this.clock = clock;
    }

    public async Task<LaboratoryDto> GetAsync(CancellationToken ct)
    {
        var settings = await db.LaboratorySettings.AsNoTracking()
            .SingleOrDefaultAsync(s => s.Id == LaboratorySettings.SingletonId, ct);
        // Only the Kind column is projected, so no image bytes are loaded; the sort runs in the
        // database.
        var images = await db.LaboratoryImages.AsNoTracking()
            .Select(i => i.Kind).OrderBy(k => k).ToArrayAsync(ct);
        // A missing row still yields a DTO, built from a default LaboratorySettings with
        // configured false, so callers can tell defaults from saved values.
        return ToDto(settings ?? new LaboratorySettings(), configured: settings != null, images);
    }

    public async Task<LaboratoryDto> UpdateAsync(
        Guid actor, UpdateLaboratoryRequest request, CancellationToken ct)
    {
        // Text turns missing or whitespace-only input into null, so the name fails here; a name
        // over 200 characters throws text_too_long instead.
        var name = Text(request.Name, 200)
            ?? throw new AuthException("laboratory_name_required", 400);
        // Length is checked after trimming: " A " becomes "A", length 1, and is rejected with the
        // same code.
        if (name.Length < 2)
        {
            throw new AuthException("laboratory_name_required", 400);
        }
        var phone = Text(request.Phone, 60);
        if (phone != null && !PhonePattern().IsMatch(phone))
        {
            throw new AuthException("phone_invalid", 400);
        }
        var email = Text(request.Email, 120);
        if (email != null && !EmailPattern().IsMatch(email))
        {
            throw new AuthException("email_invalid", 400);
        }
        // Compared as sent, untrimmed and case-sensitive: "EN", " en" and null all fail.
        if (request.DefaultLanguage is not ("ku" or "ar" or "en"))
        {
            throw new AuthException("language_invalid", 400);
        }

        // Loaded with tracking so that the assignments below are saved.
        var settings = await db.LaboratorySettings
            .SingleOrDefaultAsync(s => s.Id == LaboratorySettings.SingletonId, ct);
        var creating = settings == null;
        // Add runs only when no row exists; the new entity is tracked as Added and takes its
        // defaults from the constructor.
        settings ??= db.LaboratorySettings.Add(new LaboratorySettings()).Entity;
        if (!creating)
        {
            // The editor read Version; a concurrent edit in between wins.
            db.Entry(settings).Property(s => s.Version).OriginalValue = request.Version;
        }

        // Snapshot taken before any assignment; on creation it holds the default values of the new
        // instance.
        var before = new
        {
            settings.Name, settings.NameEn, settings.NameAr, settings.Address,
            settings.Phone, settings.Email, settings.DefaultLanguage,
        };
        settings.Name = name;
        // Optional fields are overwritten unconditionally, so omitting one or sending blank clears
        // the stored value to null.
        settings.NameEn = Text(request.NameEn, 200);
        settings.NameAr = Text(request.NameAr, 200);
        settings.Address = Text(request.Address, 400);
        settings.Phone = phone;
        settings.Email = email;
        settings.DefaultLanguage = request.DefaultLanguage;

        // The event name records whether this call created the row; entityId is null because there
        // is only one settings row.
        Audit.Add(db, clock.UtcNow, actor, creating ? "laboratory.configured" : "laboratory.updated",
            entity: "Laboratory", entityId: null, changes: new
            {
                before,
                after = new
                {
                    settings.Name, settings.NameEn, settings.NameAr, settings.Address,
                    settings.Phone, settings.Email, settings.DefaultLanguage,
                },
            });
        await db.SaveChangesAsync(ct);
        return await GetAsync(ct);
    }

    /// <summary>
    /// Kind is not checked against LaboratoryImage.Kinds here; any unknown kind simply yields null.
    /// </summary>
    public async Task<LaboratoryImage?> ImageAsync(string kind, CancellationToken ct)
    {
        return await db.LaboratoryImages.AsNoTracking()
            .SingleOrDefaultAsync(i => i.Kind == kind, ct);
    }

    public async Task SetImageAsync(
        Guid actor, string kind, byte[] data, CancellationToken ct)
    {
        if (!LaboratoryImage.Kinds.Contains(kind))
        {
            throw new AuthException("image_kind_unknown", 404);
        }
        // The size limit is applied before sniffing and before any database read.
        if (data.Length > LaboratoryImage.MaxBytes)
        {
            throw new AuthException("image_too_large", 413);
        }
        // Sniffed, not asserted.
        var type = LaboratoryImage.Sniff(data)
            ?? throw new AuthException("image_format", 415);
        // Acts as an upsert: an existing row of this kind is overwritten, otherwise a new one is
        // added.
        var row = await db.LaboratoryImages.SingleOrDefaultAsync(i => i.Kind == kind, ct);
        row ??= db.LaboratoryImages.Add(new LaboratoryImage { Kind = kind }).Entity;
        row.ContentType = type;
        row.Data = data;
        row.UpdatedAt = clock.UtcNow;
        // The audit keeps type, length and the first 16 hex characters (8 bytes) of the SHA-256
        // digest, never the image itself.
        Audit.Add(db, clock.UtcNow, actor, "laboratory.image_set",
            entity: "LaboratoryImage", entityId: kind,
            changes: new { type, bytes = data.Length, sha256 = Convert.ToHexString(SHA256.HashData(data))[..16] });
        await db.SaveChangesAsync(ct);
    }

    public async Task RemoveImageAsync(Guid actor, string kind, CancellationToken ct)
    {
        if (!LaboratoryImage.Kinds.Contains(kind))
        {
            throw new AuthException("image_kind_unknown", 404);
        }
        var row = await db.LaboratoryImages.SingleOrDefaultAsync(i => i.Kind == kind, ct);
        // Removing an image that is absent is a silent no-op, with no audit entry and no save.
        if (row == null)
        {
            return;
        }
        db.LaboratoryImages.Remove(row);
        Audit.Add(db, clock.UtcNow, actor, "laboratory.image_removed",
            entity: "LaboratoryImage", entityId: kind);
        await db.SaveChangesAsync(ct);
    }

    // Live mode: owner-only switch between training and live operation.
    public async Task<LaboratoryDto> SetLiveAsync(
        CurrentUser actor, bool live, CancellationToken ct)
    {
        // Exact, case-sensitive role match.
        if (!actor.Roles.Contains("owner"))
        {
            throw new AuthException("owner_only", 403);
        }
        // Unlike UpdateAsync, this never creates the row; an unconfigured laboratory gives 409.
        var settings = await db.LaboratorySettings
            .SingleOrDefaultAsync(s => s.Id == LaboratorySettings.SingletonId, ct)
            ?? throw new AuthException("laboratory_not_configured", 409);
        // Acts only when the requested state differs. For example, live=true while LiveSince is
        // already set saves nothing and writes no audit entry, and the original start time is
        // kept.
        if (live != (settings.LiveSince != null))
        {
            settings.LiveSince = live ? DateTimeOffset.UtcNow : null;
            Audit.Add(db, clock.UtcNow, actor.Id,
                live ? "laboratory.live_started" : "laboratory.live_cancelled",
                entity: "Laboratory", entityId: null);
            await db.SaveChangesAsync(ct);
        }
        return await GetAsync(ct);
    }

    // Simple mode: owner-only switch for the simplified reception surface.
    public async Task<LaboratoryDto> SetSimpleModeAsync(
        CurrentUser actor, bool on, CancellationToken ct)
    {
        if (!actor.Roles.Contains("owner"))
        {
            throw new AuthException("owner_only", 403);
        }
        var settings = await db.LaboratorySettings
            .SingleOrDefaultAsync(s => s.Id == LaboratorySettings.SingletonId, ct)
            ?? throw new AuthException("laboratory_not_configured", 409);
        // Same idempotent pattern: a request matching the current SimpleMode returns without an
        // audit entry or a save.
        if (settings.SimpleMode != on)
        {
            settings.SimpleMode = on;
            Audit.Add(db, clock.UtcNow, actor.Id,
                on ? "laboratory.simple_mode_on" : "laboratory.simple_mode_off",
                entity: "Laboratory", entityId: null);
            await db.SaveChangesAsync(ct);
        }
        return await GetAsync(ct);
    }

    // Whether simple mode is on; false while the laboratory is not configured.
    public static Task<bool> SimpleModeAsync(LabDbContext db, CancellationToken ct) =>
        db.LaboratorySettings.AsNoTracking()
            .AnyAsync(s => s.Id == LaboratorySettings.SingletonId && s.SimpleMode, ct);

    /// <summary>
    /// Currency and TimeZone are passed through from the row; nothing in this class assigns them.
    /// </summary>
    private static LaboratoryDto ToDto(
        LaboratorySettings s, bool configured, string[] images) => new(
            s.Name, s.NameEn, s.NameAr, s.Address, s.Phone, s.Email,
            s.DefaultLanguage, s.Currency, s.TimeZone, configured, images, s.Version, s.LiveSince,
            s.SimpleMode);

    // null for blank and for missing; trimmed and bounded otherwise.
    private static string? Text(string? value, int max)
    {
        // A null value stays null through the conditional access and is then mapped to null below.
        var trimmed = value?.Trim();
        if (string.IsNullOrEmpty(trimmed))
        {
            return null;
        }
        // Overlong text is rejected rather than truncated; the length counts UTF-16 characters
        // after trimming.
        return trimmed.Length <= max ? trimmed : throw new AuthException("text_too_long", 400);
    }

    // Accepts Arabic-Indic digits as well as ASCII ones.
    [GeneratedRegex(@"^[0-9+()\-\s٠-٩]{5,60}$")]
    private static partial Regex PhonePattern();

    [GeneratedRegex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$")]
    private static partial Regex EmailPattern();
}
