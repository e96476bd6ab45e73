/*
 * Searches, loads, registers and edits patients, and keeps the referring-doctor directory, over
 * the EF Core context. A patient save runs Validate to trim and check the request. Inside a
 * retried transaction it then takes advisory locks on the identity keys and probes for duplicates.
 * It either returns the candidates unsaved, or applies the input, writes an audit entry and
 * commits. Creating a patient or doctor needs the license check; edits skip it. Reads are
 * untracked and go through ToDto, which works out the age as of today's calendar day.
 */
using System.Text.RegularExpressions;
using Lab.Application;
using Lab.Application.Patients;
using Lab.Domain;
using Lab.Infrastructure.Licensing;
using Lab.Infrastructure.Security;
using Microsoft.EntityFrameworkCore;

namespace Lab.Infrastructure.Patients;

/// <summary>Patient registry search, registration with duplicate detection (§7.1), edits, referring doctors.</summary>
public sealed partial class PatientService
{
    /// <summary>
    /// Upper bound on duplicate candidates loaded and returned by one save.
    /// </summary>
    public const int MaxCandidates = 20;

    private readonly LabDbContext db;
    private readonly IClock clock;
    private readonly ILicenseProvider license;
    public PatientService(LabDbContext db, IClock clock, ILicenseProvider license) { this.db = db; this.clock = clock; this.license = license; }

    public async Task<List<PatientDto>> SearchAsync(string? query, int? take, CancellationToken ct)
    {
        // A null take gives 50, and values are clamped to 1..100, so take 0 gives 1 and take 500
        // gives 100.
        var limit = Math.Clamp(take ?? 50, 1, 100);
        var today = LabCalendar.Day(clock.UtcNow);
        var q = query?.Trim() ?? "";
        // Archived patients are left out of search, though GetAsync still returns them by id.
        IQueryable<Patient> rows = db.Patients.AsNoTracking().Where(p => p.ArchivedAt == null);
        if (q.Length > 0)
        {
            // The same query is tried as a patient number, a name and a phone. A part that yields
            // nothing is set to null and disables its branch below.
            var numberPart = PatientNumber.Parse(q);
            var phonePart = PersonKey.Phone(q);
            var namePart = PersonKey.Name(q);
            // Each word of the name key is escaped and joined with %, so "ali hassan" becomes
            // "%ali%hassan%" and matches those words in order with anything between.
            var like = namePart.Length == 0 ? null : "%" + string.Join("%", namePart.Split(' ').Select(EscapeLike)) + "%";
            // A phone search needs a phone key of at least four characters whose length equals the
            // number of digits typed. A key with a different length than the query's digits is not
            // used.
            var byPhone = phonePart is not null && phonePart.Length >= 4 && phonePart.Length == q.Count(char.IsDigit) ? "%" + phonePart + "%" : null;
            rows = rows.Where(p => (numberPart != null && p.PatientNo == numberPart)
                || (like != null && EF.Functions.Like(p.NameKey, like))
                || (byPhone != null && p.PhoneKey != null && EF.Functions.Like(p.PhoneKey, byPhone)));
        }
        // Newest first, with the limit applied in the database. ToDto runs after materialization
        // because it computes ages in memory.
        return (await rows.OrderByDescending(p => p.CreatedAt).Take(limit).ToListAsync(ct)).Select(p => ToDto(p, today)).ToList();
    }

    public async Task<PatientDto> GetAsync(Guid id, CancellationToken ct)
    {
        // Unknown ids give a 404.
        var p = await db.Patients.AsNoTracking().SingleOrDefaultAsync(p => p.Id == id, ct) ?? throw new AuthException("patient_not_found", 404);
        return ToDto(p, LabCalendar.Day(clock.UtcNow));
    }

    /// <summary>
    /// Registers or corrects a patient. Detection (spec §7.1): candidates share the normalized name or a
    /// normalized phone; when any exist and the caller did not confirm "not the same", nothing is saved and
    /// the candidates are returned so the caller can offer "open this patient" (likely) or
    /// "record as a different person" (possible).
    /// </summary>
    public async Task<PatientSaveResult> SaveAsync(Guid actor, Guid? id, SavePatientRequest request, CancellationToken ct)
    {
        if (id is null) await this.license.EnsureCanRecordAsync(ct); // blocks registering new patients; editing stays allowed
        var today = LabCalendar.Day(clock.UtcNow);
        // Validation runs once, outside the retryable lambda, so a retry never re-validates or
        // re-checks the license.
        var input = Validate(request, today);

        return await db.Database.CreateExecutionStrategy().ExecuteAsync(async () =>
        {
            // Clears any entities left tracked by a failed earlier attempt, so each retry starts
            // from a fresh read.
            db.ChangeTracker.Clear();
            await using var transaction = await db.Database.BeginTransactionAsync(ct);

            Patient? patient = null;
            if (id is { } existing)
            {
                patient = await db.Patients.SingleOrDefaultAsync(p => p.Id == existing, ct) ?? throw new AuthException("patient_not_found", 404);
                // The caller's Version becomes the tracked original value, so the update is judged
                // against what the caller last read, not against the row just loaded.
                db.Entry(patient).Property(p => p.Version).OriginalValue = request.Version;
            }

            // The duplicate probe is a read-modify-insert race: two terminals saving the same new person in the
            // same instant would both see "no duplicate" and both insert. Serialize on the
            // identity keys (a repeatable-read snapshot cannot see the other transaction's INSERT at all). The
            // keys are sorted so two people sharing their phone but not their name still take their locks in a
            // global order (unordered per-transaction lock order is a deadlock).
            var identityKeysChanged = patient is null || patient.NameKey != input.NameKey || patient.PhoneKey != input.PhoneKey;
            // Stays empty when an edit keeps name and phone keys. Such edits skip locking and
            // probing, and their audit records no confirmation.
            Patient[] candidates = [];
            if (identityKeysChanged)
            {
                // A missing phone key is dropped by OfType, leaving only the name lock.
                string?[] keys = [$"patient-name:{input.NameKey}", input.PhoneKey is null ? null : $"patient-phone:{input.PhoneKey}"];
                foreach (var key in keys.OfType<string>().Order(StringComparer.Ordinal))
                    await db.Database.ExecuteSqlAsync($"SELECT pg_advisory_xact_lock(hashtextextended({key}, 0))", ct);

                // Guid.Empty stands for "no self" on a new patient, so only an edited record
                // excludes itself.
                var self = patient?.Id ?? Guid.Empty;
                candidates = await db.Patients.AsNoTracking()
                    .Where(p => p.Id != self && (p.NameKey == input.NameKey || (input.PhoneKey != null && p.PhoneKey == input.PhoneKey)))
                    .OrderByDescending(p => p.CreatedAt).Take(MaxCandidates).ToArrayAsync(ct);
                // Returning here without commit disposes the transaction. Nothing is saved, the
                // locks are released and the result carries no patient.
                if (candidates.Length > 0 && !request.ConfirmedNotDuplicate)
                    return new PatientSaveResult(null, candidates.Select(c => ToDto(c, today)).ToArray());
            }

            // Computed before Apply, so it lists the fields about to change.
            string[] before = patient is null ? [] : Changes(patient, input);
            // A sequence number is drawn only for a new patient; edits get 0 and never use it.
            // PostgreSQL does not hand back nextval on rollback, so failed saves leave gaps.
            var number = patient is null
                ? await db.Database.SqlQuery<long>($"SELECT nextval('patient_numbers') AS \"Value\"").SingleAsync(ct)
                : 0;
            if (patient is null)
            {
                patient = new Patient { PatientNo = PatientNumber.Format(number), CreatedBy = actor };
                db.Patients.Add(patient);
            }

            Apply(patient!, input, today);

            // True only when candidates exist and the caller confirmed. Otherwise the method
            // already returned.
            var confirmedNotDuplicate = candidates.Length > 0;
            // Creations record matches only if there were any. Updates always record the changed
            // field names, plus matches when confirmed.
            Audit.Add(db, clock.UtcNow, actor, id is null ? "patient.created" : "patient.updated", nameof(Patient), patient!.PatientNo,
                confirmedNotDuplicate ? "confirmed_not_duplicate" : null,
                id is null
                    ? (confirmedNotDuplicate ? new { possibleMatches = candidates.Select(c => c.PatientNo).ToArray() } : null)
                    : (object)new { fields = before, possibleMatches = confirmedNotDuplicate ? candidates.Select(c => c.PatientNo).ToArray() : null });

            await db.SaveChangesAsync(ct);
            await transaction.CommitAsync(ct);
            return new PatientSaveResult(ToDto(patient!, today), []);
        });
    }

    /// <summary>Doctor directory. Searchable; optionally includes inactive doctors.</summary>
    public async Task<List<DoctorDto>> DoctorsAsync(string? query, bool includeInactive, CancellationToken ct)
    {
        IQueryable<ReferringDoctor> rows = db.ReferringDoctors.AsNoTracking();
        // Inactive doctors are hidden unless asked for.
        if (!includeInactive) rows = rows.Where(d => d.IsActive);
        var namePart = PersonKey.Name(query);
        if (namePart.Length > 0)
        {
            var like = "%" + string.Join("%", namePart.Split(' ').Select(EscapeLike)) + "%";
            rows = rows.Where(d => EF.Functions.Like(d.NameKey, like));
        }
        // Sorted by name and capped at 500 rows.
        return await rows.OrderBy(d => d.Name).Take(500)
            .Select(d => new DoctorDto(d.Id, d.Name, d.Specialty, d.Phone, d.Workplace, d.IsActive, d.Version))
            .ToListAsync(ct);
    }

    public async Task<DoctorDto> SaveDoctorAsync(Guid actor, Guid? id, SaveDoctorRequest request, CancellationToken ct)
    {
        if (id is null) await this.license.EnsureCanRecordAsync(ct);
        var name = Text(request.Name, 150);
        // The trimmed name must be 2 to 150 characters.
        if (name is null || name.Length < 2) throw new AuthException("doctor_name_required", 400);
        var phone = Text(request.Phone, 60);
        if (phone is not null && !PhonePattern().IsMatch(phone)) throw new AuthException("phone_invalid", 400);
        var specialty = Text(request.Specialty, 120);
        var workplace = Text(request.Workplace, 200);
        var nameKey = PersonKey.Name(name);
        var phoneKey = PersonKey.Phone(phone);

        ReferringDoctor? doctor = null;
        if (id is { } existing)
        {
            doctor = await db.ReferringDoctors.SingleOrDefaultAsync(d => d.Id == existing, ct) ?? throw new AuthException("doctor_not_found", 404);
            db.Entry(doctor).Property(d => d.Version).OriginalValue = request.Version;
        }
        // The record itself is excluded, so re-saving a doctor unchanged does not collide with
        // itself.
        if (await SameDoctorExistsAsync(doctor?.Id ?? Guid.Empty, nameKey, phoneKey, ct))
            throw new AuthException("doctor_exists", 409);

        var created = doctor is null;
        doctor ??= db.ReferringDoctors.Add(new ReferringDoctor()).Entity;
        doctor.Name = name; doctor.NameKey = nameKey;
        doctor.Specialty = specialty; doctor.Phone = phone; doctor.Workplace = workplace; doctor.IsActive = request.IsActive;
        Audit.Add(db, clock.UtcNow, actor, created ? "doctor.created" : "doctor.updated", nameof(ReferringDoctor), doctor.Id.ToString(), null, new { name, active = request.IsActive });
        await db.SaveChangesAsync(ct);
        return new DoctorDto(doctor.Id, doctor.Name, doctor.Specialty, doctor.Phone, doctor.Workplace, doctor.IsActive, doctor.Version);
    }

    // Same name + same phone already in the directory = the same physician
    // → block the duplicate so the picker never offers the same doctor twice. The directory is small,
    // so the phone comparison runs in memory.
    private async Task<bool> SameDoctorExistsAsync(Guid self, string nameKey, string? phoneKey, CancellationToken ct)
    {
        var others = await db.ReferringDoctors.AsNoTracking()
            .Where(d => d.Id != self && d.NameKey == nameKey).Select(d => d.Phone).ToListAsync(ct);
        // Stored phones are normalized here with PersonKey.Phone, like the incoming key, so
        // differently formatted numbers compare equal.
        return others.Any(p => PersonKey.Phone(p) == phoneKey);
    }

    /// <summary>
    /// Compares raw values, not keys. Birth date, age value and age unit are reported together as
    /// "Age".
    /// </summary>
    private static string[] Changes(Patient p, Input i)
    {
        var changed = new List<string>();
        if (p.FullName != i.FullName) changed.Add(nameof(p.FullName));
        if (p.BirthDate != i.BirthDate || p.AgeValue != i.AgeValue || p.AgeUnit != i.AgeUnit) changed.Add("Age");
        if (p.Sex != i.Sex) changed.Add(nameof(p.Sex));
        if (p.Phone != i.Phone) changed.Add(nameof(p.Phone));
        if (p.Address != i.Address) changed.Add(nameof(p.Address));
        if (p.Notes != i.Notes) changed.Add(nameof(p.Notes));
        return [.. changed];
    }

    private static Input Validate(SavePatientRequest r, DateOnly today)
    {
        var name = Text(r.FullName, 200);
        var nameKey = PersonKey.Name(name);
        if (name is null || nameKey.Length == 0) throw new AuthException(PatientErrors.NameRequired, 400);
        // Exactly one of birth date or age must be given.
        if (r.BirthDate is null && r.AgeValue is null) throw new AuthException(PatientErrors.BirthOrAge, 400);
        if (r.BirthDate is not null && r.AgeValue is not null) throw new AuthException(PatientErrors.BirthAndAge, 400);
        // The birth date may not be in the future or further back than the largest allowed age in
        // years.
        if (r.BirthDate is { } b && (b > today || b < today.AddYears(-AgeUnit.Max[AgeUnit.Years])))
            throw new AuthException(PatientErrors.BirthDateInvalid, 400);
        // Any unit is dropped when no age value is given.
        var unit = r.AgeValue is null ? null : r.AgeUnit;
        // The unit must be a key of AgeUnit.Max, and the value must lie in 0..max for that unit.
        if (r.AgeValue is { } v && (unit is null || !AgeUnit.Max.TryGetValue(unit, out var max) || v < 0 || v > max))
            throw new AuthException(PatientErrors.AgeInvalid, 400);
        // A null sex is checked as the empty string against Sex.All.
        if (!Sex.All.Contains(r.Sex ?? "")) throw new AuthException(PatientErrors.SexInvalid, 400);
        var phone = Text(r.Phone, 60);
        if (phone is not null && !PhonePattern().IsMatch(phone)) throw new AuthException("phone_invalid", 400);
        return new Input(name, nameKey, r.BirthDate, r.AgeValue, unit, r.Sex, phone, PersonKey.Phone(phone),
            Text(r.Address, 400), Text(r.Notes, 1000));
    }

    private static void Apply(Patient p, Input i, DateOnly today)
    {
        // An unchanged recorded age keeps the day it was recorded, so the patient does not grow younger.
        var sameAge = p.AgeValue == i.AgeValue && p.AgeUnit == i.AgeUnit && p.AgeRecordedOn is not null;
        // Example: a record of 30 years saved again as 30 years keeps its old date; changing it to
        // 31 sets today; removing the age clears the date.
        p.AgeRecordedOn = i.AgeValue is null ? null : sameAge ? p.AgeRecordedOn : today;
        p.FullName = i.FullName; p.NameKey = i.NameKey; p.BirthDate = i.BirthDate;
        p.AgeValue = i.AgeValue; p.AgeUnit = i.AgeUnit; p.Sex = i.Sex ?? Sex.Unknown;
        p.Phone = i.Phone; p.PhoneKey = i.PhoneKey; p.Address = i.Address; p.Notes = i.Notes;
    }

    public static PatientDto ToDto(Patient p, DateOnly today)
    {
        // Age is derived for today, so it can differ from the stored value.
        var age = p.AgeOn(today);
        return new(p.Id, p.PatientNo, p.FullName, p.BirthDate, p.AgeValue, p.AgeUnit, p.AgeRecordedOn, age?.Value, age?.Unit,
            p.Sex, p.Phone, p.Address, p.Notes, p.CreatedAt, p.Version);
    }

    /// <summary>
    /// Backslashes are doubled first, so the escapes added for % and _ are not escaped again.
    /// </summary>
    private static string EscapeLike(string s) => s.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
    /// <summary>
    /// Trims input and turns empty into null. Overlong text is rejected with 400 rather than cut
    /// short.
    /// </summary>
    private static string? Text(string? value, int max)
    {
        value = value?.Trim();
        if (string.IsNullOrEmpty(value)) return null;
        if (value.Length > max) throw new AuthException("text_too_long", 400);
        return value;
    }

    /// <summary>
    /// Allows 5 to 60 characters of ASCII or Arabic-Indic digits, plus signs, parentheses, hyphens
    /// and whitespace.
    /// </summary>
    [GeneratedRegex(@"^[0-9+()\-\s٠-٩]{5,60}$")]
    private static partial Regex PhonePattern();

    /// <summary>
    /// The validated, trimmed request together with its computed name and phone keys.
    /// </summary>
    private sealed record Input(string FullName, string NameKey, DateOnly? BirthDate, int? AgeValue, string? AgeUnit,
        string? Sex, string? Phone, string? PhoneKey, string? Address, string? Notes);
}
