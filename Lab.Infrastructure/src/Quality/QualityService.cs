using Lab.Application;
using Lab.Application.Quality;
using Lab.Domain;
using Lab.Infrastructure.Security;
using Microsoft.EntityFrameworkCore;

namespace Lab.Infrastructure.Quality;

/// <summary>Instruments and the internal quality-control register.
/// Levey-Jennings data is computed here as plain numbers; drawing the
/// chart is the client's job, so this has no heavier dependency than
/// the database.</summary>
public sealed class QualityService
{
    private readonly LabDbContext db;
    private readonly IClock clock;

    public QualityService(LabDbContext db, IClock clock)
    {
        this.db = db;
        this.clock = clock;
    }

    /// <summary>
    /// Day boundaries follow LabCalendar, not the raw UTC date. Every expiry and day comparison
    /// here uses it.
    /// </summary>
    private DateOnly Today => LabCalendar.Day(clock.UtcNow);

    // ----- instruments ------------------------------------------------

    public async Task<List<InstrumentDto>> InstrumentsAsync(
        CurrentUser user, CancellationToken ct)
    {
        // The department list is tiny; pass it in rather than asking the
        // ORM to translate string-key lookups.
        var codes = await db.Departments.AsNoTracking()
            .ToDictionaryAsync(d => d.Id, d => d.Code, ct);

        // Visibility is filtered in memory, because Sees is a C# method the ORM cannot translate.
        return (await db.Instruments.AsNoTracking().OrderBy(i => i.Code).ToListAsync(ct))
            .Where(i => Sees(user, i.DepartmentId))
            .Select(i => Dto(i, codes))
            .ToList();
    }

    /// <summary>
    /// An unknown department shows an empty code, not an error.
    /// </summary>
    private static InstrumentDto Dto(Instrument i, IReadOnlyDictionary<Guid, string> codes) => new(
        i.Id, i.Code, i.Name, i.DepartmentId,
        codes.GetValueOrDefault(i.DepartmentId, ""),
        i.Kind, i.Model, i.SerialNo, i.IsActive, i.Version);

    public async Task<InstrumentDto> SaveInstrumentAsync(
        Guid actor, Guid? id, SaveInstrumentRequest r, CancellationToken ct)
    {
        // Codes are stored upper-case, so "ab1" and "AB1" collide on uniqueness.
        var code = Text(r.Code, 30)?.ToUpperInvariant();
        var name = Text(r.Name, 150);
        if (code == null || name == null)
            throw new AuthException("instrument_fields_required", 400);
        // A missing kind is tested as an empty string instead of throwing.
        if (!InstrumentKind.All.Contains(r.Kind ?? ""))
            throw new AuthException("instrument_kind_invalid", 400);
        if (!await db.Departments.AnyAsync(d => d.Id == r.DepartmentId, ct))
            throw new AuthException("qc_department_not_found", 404);

        Instrument instrument;
        // A null id means create, a value means update.
        if (id is Guid existing)
        {
            instrument = await db.Instruments.SingleOrDefaultAsync(i => i.Id == existing, ct)
                ?? throw new AuthException("instrument_not_found", 404);
            // The save is checked against the version the client sent, not the one just loaded.
            // With Version as the concurrency token, an edit made from a stale copy fails instead
            // of overwriting a newer one.
            db.Entry(instrument).Property(i => i.Version).OriginalValue = r.Version;
        }
        else
        {
            instrument = new Instrument();
            db.Instruments.Add(instrument);
        }
        if (await db.Instruments.AnyAsync(i => i.Id != instrument.Id && i.Code == code, ct))
            throw new AuthException("instrument_code_taken", 409);

        instrument.Code = code;
        instrument.Name = name;
        instrument.DepartmentId = r.DepartmentId;
        instrument.Kind = r.Kind;
        instrument.Model = Text(r.Model, 100);
        instrument.SerialNo = Text(r.SerialNo, 60);
        instrument.IsActive = r.IsActive;
        Audit.Add(db, clock.UtcNow, actor, "instrument.saved", "Instrument", instrument.Id.ToString(),
            null, new { code, kind = r.Kind, active = r.IsActive });
        try
        {
            await db.SaveChangesAsync(ct);
        }
        catch (DbUpdateException e) when (e.InnerException is Npgsql.PostgresException
                { SqlState: Npgsql.PostgresErrorCodes.UniqueViolation })
        { throw new AuthException("instrument_code_taken", 409); }

        // Department codes are reloaded after the save so the returned row carries the department
        // code, as the list does.
        var codes = await db.Departments.AsNoTracking()
            .ToDictionaryAsync(d => d.Id, d => d.Code, ct);
        return Dto(instrument, codes);
    }

    // ----- maintenance ------------------------------------------------

    public async Task<List<MaintenanceEventDto>> LogAsync(
        CurrentUser user, Guid instrumentId, CancellationToken ct)
    {
        var instrument = await InstrumentAsync(instrumentId, ct);
        if (!Sees(user, instrument.DepartmentId)) throw new AuthException("qc_not_your_department", 403);

        // Capped at the newest 500 entries. CreatedAt breaks ties between entries with the same
        // At.
        var events = await db.MaintenanceEvents.AsNoTracking()
            .Where(m => m.InstrumentId == instrumentId)
            .OrderByDescending(m => m.At).ThenByDescending(m => m.CreatedAt)
            .Take(500).ToListAsync(ct);
        var names = await NamesAsync(events.Select(m => m.By), ct);
        return events.Select(m => new MaintenanceEventDto(
            m.Id, m.InstrumentId, instrument.Code,
            m.Kind, m.Description,
            names.GetValueOrDefault(m.By, ""),
            m.At)).ToList();
    }

    public async Task<MaintenanceEventDto> AddLogAsync(
        CurrentUser user, Guid instrumentId, AddMaintenanceRequest r, CancellationToken ct)
    {
        if (!MaintenanceKind.All.Contains(r.Kind ?? ""))
            throw new AuthException("maintenance_kind_invalid", 400);
        // A bare "fixed" tells the next person nothing; require a few
        // words so the record is still useful a year later.
        var description = Text(r.Description, 1000);
        // The minimum length is checked after trimming, so padding with spaces does not satisfy
        // it.
        if (description == null || description.Length < 3)
            throw new AuthException("maintenance_description_required", 400);

        var instrument = await InstrumentAsync(instrumentId, ct);
        Must(user, "qc.run", instrument.DepartmentId);
        // One instant feeds both At and Day so the two never disagree across midnight.
        var at = clock.UtcNow;
        var entry = new MaintenanceEvent
        {
            InstrumentId = instrument.Id, Kind = r.Kind, Description = description,
            By = user.Id, At = at, Day = LabCalendar.Day(at),
        };
        db.MaintenanceEvents.Add(entry);
        Audit.Add(db, at, user.Id, "maintenance.recorded", "Instrument", instrument.Code,
            null, new { kind = r.Kind });
        await db.SaveChangesAsync(ct);
        return new MaintenanceEventDto(
            entry.Id, instrument.Id, instrument.Code,
            entry.Kind, entry.Description, user.DisplayName, entry.At);
    }

    private async Task<Instrument> InstrumentAsync(Guid id, CancellationToken ct) =>
        await db.Instruments.AsNoTracking().SingleOrDefaultAsync(i => i.Id == id, ct)
            ?? throw new AuthException("instrument_not_found", 404);

    // ----- control materials -----------------------------------------

    public async Task<List<QcControlDto>> ControlsAsync(
        CurrentUser user, Guid? testId, bool all, CancellationToken ct)
    {
        var q = db.QcControls.AsNoTracking();
        if (testId != null) q = q.Where(c => c.TestId == testId);
        if (!all) q = q.Where(c => c.IsActive);
        // Loaded first, then filtered by visibility in memory, for the same reason as in
        // InstrumentsAsync.
        var list = (await q.ToListAsync(ct)).Where(c => Sees(user, c.DepartmentId)).ToList();
        return await ControlDtosAsync(list, ct);
    }

    /// <summary>Turn controls into their display form. Shared by the
    /// list and by save, which must return the same row the list would —
    /// otherwise a freshly saved control could show a blank test or an
    /// unresolved level-flag until the next reload.</summary>
    private async Task<List<QcControlDto>> ControlDtosAsync(
        List<QcControl> list, CancellationToken ct)
    {
        var testIds = list.Select(c => c.TestId).Distinct().ToArray();
        var tests = await db.Tests.AsNoTracking().Where(t => testIds.Contains(t.Id))
            .ToDictionaryAsync(t => t.Id, ct);
        var codes = await db.Departments.AsNoTracking().ToDictionaryAsync(d => d.Id, d => d.Code, ct);
        var instrumentIds = list.Where(c => c.InstrumentId != null)
            .Select(c => c.InstrumentId!.Value).Distinct().ToArray();
        var instruments = await db.Instruments.AsNoTracking().Where(i => instrumentIds.Contains(i.Id))
            .ToDictionaryAsync(i => i.Id, i => i.Code, ct);
        var today = Today;
        var names = await NamesAsync(list.Select(c => c.CreatedBy), ct);

        // Controls whose test is missing sort first, under an empty code.
        return list
            .OrderBy(c => tests.TryGetValue(c.TestId, out var t) ? t.Code : "")
            .ThenBy(c => c.ComponentCode).ThenBy(c => c.Level).ThenBy(c => c.LotNo)
            .Select(c => new QcControlDto(
            c.Id, c.TestId,
            tests.TryGetValue(c.TestId, out var t) ? t.Code : "",
            tests.TryGetValue(c.TestId, out var t2) ? t2.Name : "",
            c.DepartmentId, codes.GetValueOrDefault(c.DepartmentId, ""),
            c.ComponentCode, c.InstrumentId,
            c.InstrumentId is Guid iid ? instruments.GetValueOrDefault(iid) : null,
            c.Material, c.Level, c.LotNo, c.ExpiryDate, c.Low, c.High, c.Unit,
            c.IsActive, c.ExpiryDate < today,
            names.GetValueOrDefault(c.CreatedBy, ""), c.Version)).ToList();
    }

    public async Task<QcControlDto> SaveControlAsync(
        CurrentUser user, SaveQcControlRequest r, CancellationToken ct)
    {
        var material = Text(r.Material, 120);
        var level = Text(r.Level, 30);
        var lot = Text(r.LotNo, 50);
        var component = Text(r.ComponentCode, 30)?.ToUpperInvariant();
        if (material == null || level == null || lot == null || component == null)
            throw new AuthException("qc_control_fields_required", 400);
        // Without this an inverted range tags every reading out-of-control,
        // and the chart shows nothing but failures.
        if (!QcLimits.IsRange(r.Low, r.High))
            throw new AuthException("qc_range_invalid", 400);
        // A control that is already expired is refused at entry, so a run
        // can never be validly recorded against it.
        if (r.ExpiryDate < Today)
            throw new AuthException("qc_control_expired", 400);

        var test = await db.Tests.AsNoTracking().SingleOrDefaultAsync(t => t.Id == r.TestId, ct)
            ?? throw new AuthException("qc_test_not_found", 404);
        Must(user, "qc.manage", test.DepartmentId);

        // Only a numeric component has an interval to flag; a qualitative
        // control could never fail, so it is not a control.
        var approved = await db.TestVersions.AsNoTracking()
            .Where(v => v.TestId == test.Id && v.Status == "approved")
            .SelectMany(v => v.Components)
            .Where(c => c.Code == component)
            .Select(c => new { c.ResultType, c.Unit })
            .SingleOrDefaultAsync(ct);
        if (approved == null || approved.ResultType != "numeric")
            throw new AuthException("qc_component_not_numeric", 400);

        if (r.InstrumentId is Guid iid)
        {
            var instrument = await InstrumentAsync(iid, ct);
            if (instrument.DepartmentId != test.DepartmentId)
                throw new AuthException("qc_instrument_other_department", 400);
            if (!instrument.IsActive) throw new AuthException("instrument_inactive", 409);
        }

        // Save always creates a new control; limits are never edited in place. A clash on the
        // table's unique constraint becomes qc_control_taken.
        var control = new QcControl
        {
            TestId = test.Id, DepartmentId = test.DepartmentId, ComponentCode = component,
            InstrumentId = r.InstrumentId, Material = material, Level = level, LotNo = lot,
            ExpiryDate = r.ExpiryDate, Low = r.Low, High = r.High, Unit = approved.Unit,
            CreatedBy = user.Id,
        };
        db.QcControls.Add(control);
        Audit.Add(db, clock.UtcNow, user.Id, "qc_control.saved", "QcControl", control.Id.ToString(),
            null, new
            {
                test = test.Code, component, level, lot = lot, low = r.Low, high = r.High,
                expiry = r.ExpiryDate,
            });
        try { await db.SaveChangesAsync(ct); }
        catch (DbUpdateException e) when (e.InnerException is Npgsql.PostgresException
                { SqlState: Npgsql.PostgresErrorCodes.UniqueViolation })
        { throw new AuthException("qc_control_taken", 409); }

        // Return the control as a list would show it, so the caller can
        // display it at once instead of waiting for a reload.
        return (await ControlDtosAsync(new List<QcControl> { control }, ct)).Single();
    }

    public async Task<QcControlDto> SetControlActiveAsync(
        CurrentUser user, Guid id, SetQcControlActiveRequest r, CancellationToken ct)
    {
        var control = await db.QcControls.SingleOrDefaultAsync(c => c.Id == id, ct)
            ?? throw new AuthException("qc_control_not_found", 404);
        Must(user, "qc.manage", control.DepartmentId);
        // Same rule as for instruments: the change only applies if the client's version is still
        // current.
        db.Entry(control).Property(c => c.Version).OriginalValue = r.Version;
        control.IsActive = r.IsActive;
        Audit.Add(db, clock.UtcNow, user.Id, "qc_control.changed", "QcControl", control.Id.ToString(),
            null, new { active = r.IsActive });
        await db.SaveChangesAsync(ct);
        return (await ControlDtosAsync(new List<QcControl> { control }, ct)).Single();
    }

    // ----- runs --------------------------------------------------------

    /// <summary>Runs in a date range, for the Levey-Jennings view. The
    /// range is capped so a chart cannot pull an entire year into memory.</summary>
    public async Task<List<QcRunDto>> RunsAsync(
        CurrentUser user, DateOnly? from, DateOnly? to, Guid? controlId, CancellationToken ct)
    {
        var start = from ?? Today.AddDays(-30);
        var end = to ?? Today;
        // A reversed range is swapped instead of refused.
        if (end < start) (start, end) = (end, start);
        // The limit is on the difference in day numbers. A difference of 92 is accepted, which
        // covers 93 calendar days inclusive. The 30-day default covers 31 days.
        if (end.DayNumber - start.DayNumber > 92)
            throw new AuthException("qc_range_too_wide", 400);

        var q = db.QcRuns.AsNoTracking()
            .Where(r => r.Day >= start && r.Day <= end);
        if (controlId is Guid id) q = q.Where(r => r.ControlId == id);

        var rows = await (from r in q
                          join c in db.QcControls.AsNoTracking() on r.ControlId equals c.Id
                          select new { r, c }).ToListAsync(ct);
        // With nothing in range, the remaining lookups are skipped.
        if (rows.Count == 0) return new();

        var visible = rows.Where(x => Sees(user, x.c.DepartmentId)).OrderBy(x => x.r.At).ToList();

        // The analyte code per control, via its test.
        var testIds = visible.Select(x => x.c.TestId).Distinct().ToArray();
        var tests = await db.Tests.AsNoTracking().Where(t => testIds.Contains(t.Id))
            .ToDictionaryAsync(t => t.Id, t => t.Code, ct);

        // Names cover both the runner and the author of any corrective action.
        var names = await NamesAsync(
            visible.Select(x => x.r.By).Concat(visible.Where(x => x.r.ActionBy != null).Select(x => x.r.ActionBy!.Value)),
            ct);
        return visible.Select(x => RunDto(x.r, x.c,
            tests.GetValueOrDefault(x.c.TestId, ""), names)).ToList();
    }

    private static QcRunDto RunDto(QcRun r, QcControl c, string testCode,
        IReadOnlyDictionary<Guid, string> names) => new(
        r.Id, c.Id, testCode, c.ComponentCode, c.Material, c.Level, c.LotNo,
        r.Value, c.Low, c.High, c.Unit, r.Pass, r.Note,
        names.GetValueOrDefault(r.By, ""), r.At, r.Day,
        r.CorrectiveAction, r.ActionBy == null ? null : names.GetValueOrDefault(r.ActionBy.Value, ""),
        r.ActionAt);

    public async Task<QcRunDto> AddRunAsync(CurrentUser user, AddQcRunRequest r, CancellationToken ct)
    {
        // A run carries no precision check of its own, but refusing a value
        // beyond any measurable scale keeps a typo's scientific notation
        // from being trusted as a result.
        const decimal maxValue = 1_000_000_000m;
        // Values must be under 1e9 in magnitude and have at most six decimal places. For example,
        // 12.345678 is accepted and 12.3456789 is refused, not rounded.
        if (Math.Abs(r.Value) >= maxValue || decimal.Round(r.Value, 6) != r.Value)
            throw new AuthException("qc_value_invalid", 400);

        var control = await db.QcControls.AsNoTracking()
            .SingleOrDefaultAsync(c => c.Id == r.ControlId, ct)
            ?? throw new AuthException("qc_control_not_found", 404);
        Must(user, "qc.run", control.DepartmentId);
        // A retired control takes no new runs.
        if (!control.IsActive) throw new AuthException("qc_control_inactive", 409);
        var now = clock.UtcNow;
        var today = LabCalendar.Day(now);
        // Strictly before today: runs are still accepted on the expiry day itself.
        if (control.ExpiryDate < today)
            throw new AuthException("qc_control_expired", 409);

        // Pass is fixed from the limits at recording time and stored, so later changes to a
        // control's range do not rewrite past runs. At and Day come from the same instant, so they
        // always agree.
        var run = new QcRun
        {
            ControlId = control.Id, TestId = control.TestId, Value = r.Value,
            Pass = QcLimits.Passes(r.Value, control.Low, control.High),
            Note = Text(r.Note, 300),
            By = user.Id, At = now, Day = today,
        };
        db.QcRuns.Add(run);
        // SingleAsync throws if the control's test is gone; the test is expected to exist.
        var testCode = await db.Tests.AsNoTracking().Where(t => t.Id == control.TestId)
            .Select(t => t.Code).SingleAsync(ct);
        Audit.Add(db, now, user.Id, "qc_run.recorded", "QcControl", control.Id.ToString(),
            null, new { test = testCode, level = control.Level, pass = run.Pass });
        await db.SaveChangesAsync(ct);
        // A new run has no action yet, so only the recording user's name is needed.
        return RunDto(run, control, testCode, new Dictionary<Guid, string> { [user.Id] = user.DisplayName });
    }

    /// <summary>Write down why a failed run was accepted anyway. A labelled
    /// out-of-control run needs something above it naming who looked at it,
    /// so the control can be seen to have been handled rather than ignored.
    /// One annotation per run; written once.</summary>
    public async Task<QcRunDto> ActionAsync(
        CurrentUser user, long runId, CorrectiveActionRequest r, CancellationToken ct)
    {
        var action = Text(r.Action, 1000);
        if (action == null || action.Length < 3)
            throw new AuthException("qc_action_required", 400);
        var run = await db.QcRuns.SingleOrDefaultAsync(x => x.Id == runId, ct)
            ?? throw new AuthException("qc_run_not_found", 404);
        var control = await db.QcControls.AsNoTracking()
            .SingleAsync(c => c.Id == run.ControlId, ct);
        Must(user, "qc.run", control.DepartmentId);
        // A within-limits run needs no explanation.
        if (run.Pass) throw new AuthException("qc_run_passed", 409);
        // One annotation per run, written once.
        if (run.CorrectiveAction != null) throw new AuthException("qc_action_already_written", 409);

        var now = clock.UtcNow;
        run.CorrectiveAction = action;
        run.ActionBy = user.Id;
        run.ActionAt = now;
        var testCode = await db.Tests.AsNoTracking().Where(t => t.Id == control.TestId)
            .Select(t => t.Code).SingleAsync(ct);
        Audit.Add(db, now, user.Id, "qc_run.action", "QcControl", control.Id.ToString(),
            null, new { test = testCode, run = run.Id });
        await db.SaveChangesAsync(ct);
        // The run's author may differ from the user writing the action, so both names are fetched.
        var names = await NamesAsync(new[] { run.By, user.Id }, ct);
        return RunDto(run, control, testCode, names);
    }

    // ----- dashboard ---------------------------------------------------

    public async Task<List<QcTestStateDto>> StatusAsync(
        CurrentUser user, DateOnly? day, CancellationToken ct)
    {
        var on = day ?? Today;
        var controls = await db.QcControls.AsNoTracking()
            .Where(c => c.IsActive).ToListAsync(ct);
        controls = controls.Where(c => Sees(user, c.DepartmentId)).ToList();
        if (controls.Count == 0) return new();

        var ids = controls.Select(c => c.Id).ToArray();
        // The latest run of the day asked for, as the release gate reads it, so a control with no
        // run that day shows as missing.
        var latestByControl = await db.QcRuns.AsNoTracking()
            .Where(r => ids.Contains(r.ControlId) && r.Day == on)
            .GroupBy(r => r.ControlId)
            .Select(g => g.OrderByDescending(r => r.At).First())
            .ToDictionaryAsync(r => r.ControlId, ct);

        var countByControl = await db.QcRuns.AsNoTracking()
            .Where(r => ids.Contains(r.ControlId) && r.Day == on)
            .GroupBy(r => r.ControlId)
            .Select(g => new { g.Key, N = g.Count() })
            .ToDictionaryAsync(x => x.Key, x => x.N, ct);

        var testIds = controls.Select(c => c.TestId).Distinct().ToArray();
        var tests = await db.Tests.AsNoTracking().Where(t => testIds.Contains(t.Id))
            .ToDictionaryAsync(t => t.Id, ct);
        var codes = await db.Departments.AsNoTracking().ToDictionaryAsync(d => d.Id, d => d.Code, ct);

        return controls
            .GroupBy(c => c.TestId)
            .Select(g =>
            {
                var test = tests[g.Key];
                var tiles = g.OrderBy(c => c.ComponentCode).ThenBy(c => c.Level).Select(c =>
                {
                    latestByControl.TryGetValue(c.Id, out var run);
                    return new QcControlStateDto(
                        c.Id, c.ComponentCode, c.Material, c.Level, c.LotNo,
                        c.ExpiryDate < on,
                        run?.Pass, run?.Value, run?.At,
                        countByControl.GetValueOrDefault(c.Id));
                }).ToArray();
                return new QcTestStateDto(
                    test.Id, test.Code, test.Name, test.DepartmentId,
                    codes.GetValueOrDefault(test.DepartmentId, ""),
                    QcState.Of(tiles.Select(t => t.LatestPass).ToList()),
                    tiles);
            })
            .OrderBy(s => s.DepartmentCode).ThenBy(s => s.TestCode)
            .ToList();
    }

    /// <summary>Messages received from the instruments the user may see,
    /// newest first, optionally for one instrument and one status.</summary>
    public async Task<List<InstrumentMessageDto>> MessagesAsync(
        CurrentUser user, Guid? instrumentId, string? status, CancellationToken ct)
    {
        var all = await db.Instruments.AsNoTracking().ToListAsync(ct);
        // Unlike Sees, instruments.manage alone grants nothing here. Only qc.run or qc.manage in
        // the instrument's department counts.
        var instruments = all
            .Where(i => user.CanIn("qc.run", i.DepartmentId) || user.CanIn("qc.manage", i.DepartmentId))
            .ToDictionary(i => i.Id, i => i.Code);
        // When instrumentId is not among the visible instruments, ids is empty and the result is
        // an empty list.
        var ids = instruments.Keys.Where(k => instrumentId == null || k == instrumentId).ToArray();
        var rows = await db.InstrumentMessages.AsNoTracking()
            .Where(m => ids.Contains(m.InstrumentId) && (status == null || m.Status == status))
            .OrderByDescending(m => m.ReceivedAt)
            .Take(1000)
            .ToListAsync(ct);
        var itemIds = rows.Where(m => m.OrderItemId != null)
            .Select(m => m.OrderItemId!.Value).Distinct().ToArray();
        var orders = await db.OrderItems.AsNoTracking().Where(i => itemIds.Contains(i.Id))
            .Join(db.Orders.AsNoTracking(), i => i.OrderId, o => o.Id, (i, o) => new { i.Id, o.OrderNo })
            .ToDictionaryAsync(x => x.Id, x => x.OrderNo, ct);
        return rows
            .Select(m => Dto(m, instruments[m.InstrumentId],
                m.OrderItemId is Guid i ? orders.GetValueOrDefault(i) : null,
                false)).ToList();
    }


    // -------------------------------------------------------------------
    // Instrument bridge
    //
    // What comes off an analyzer is a machine format and not ours. The
    // adapter turns it into plain fields, and everything downstream is
    // then a single code path.
    // -------------------------------------------------------------------

    /// <summary>Record receipt of one message from an instrument, and try
    /// to match it. Receipt succeeds once the instrument is known:
    /// identifying the test is someone else's job, and losing a message
    /// because that job was not finished would read to the instrument as
    /// silence. Whether the delivery is the same event sent again is
    /// decided by the protocol's own message number.</summary>
    public async Task<InstrumentMessageDto> ReceiveMessageAsync(
        CurrentUser user, Guid instrumentId, ReceiveInstrumentMessageRequest r, CancellationToken ct)
    {
        // The raw text is stored, so unbounded input is refused rather
        // than trimmed; the cap keeps one request from holding an
        // unbounded amount of memory while it is parsed.
        const int maxRaw = SimulatorAdapter.MaxRaw;
        var raw = r.Raw ?? "";
        // Whitespace-only text counts as empty. These cheap checks run before any database work.
        if (raw.Trim().Length == 0) throw new AuthException("instrument_message_unreadable", 400);
        // The length is measured on the untrimmed text, because that is what gets stored.
        if (raw.Length > maxRaw) throw new AuthException("instrument_message_too_long", 400);

        var instrument = await InstrumentAsync(instrumentId, ct);
        Must(user, "qc.run", instrument.DepartmentId);
        if (instrument.Kind != "simulator")
            // Only the simulator's protocol has been specified.
            throw new AuthException("instrument_not_simulator", 409);
        // A retired analyzer takes nothing, or its old config would
        // quietly keep creating results.
        if (!instrument.IsActive) throw new AuthException("instrument_inactive", 409);

        var parsed = new SimulatorAdapter().Parse(raw);
        // A message without its own number still has to be recorded —
        // refusing it is how a result goes missing without anyone seeing
        // it happen — but it cannot be recognised as a delivery that has
        // already happened. Use a value no instrument will send, so every
        // such message keeps its own row instead of colliding on one key.
        var messageId = parsed.MessageId ?? $"unread-{Guid.NewGuid():N}";
        // Message numbers are scoped per instrument. The same number from two analyzers gives two
        // separate rows.
        var already = await db.InstrumentMessages.AsNoTracking()
            .SingleOrDefaultAsync(m => m.InstrumentId == instrument.Id && m.MessageId == messageId, ct);
        // A repeat delivery returns the stored row with duplicate = true. It is not matched again
        // and not audited again, so a resend cannot attach a second result.
        if (already != null) return await MessageDtoAsync(already, instrument.Code, true, ct);

        var message = new InstrumentMessage
        {
            InstrumentId = instrument.Id, MessageId = messageId, Raw = raw,
            ReceivedAt = clock.UtcNow, SpecimenNo = parsed.SpecimenNo,
            TestCode = parsed.TestCode, ValueText = parsed.ValueText,
            ReceivedBy = user.Id,
        };
        var problem = parsed.Problem;
        Guid? itemId;
        // A parse problem wins: matching is skipped and that problem is stored. Otherwise the
        // problem, if any, comes from matching.
        if (problem != null) itemId = null;
        else (itemId, problem) = await MatchAsync(instrument, parsed, ct);
        message.OrderItemId = itemId;
        message.Problem = problem;
        // A delivery that cannot be tied to one ordered test waits in
        // quarantine for a person.
        message.Status = itemId == null ? "quarantined" : "matched";
        db.InstrumentMessages.Add(message);
        Audit.Add(db, message.ReceivedAt, user.Id, "instrument_message.received", "Instrument",
            instrument.Code, null, new { message = messageId, status = message.Status, problem });
        try
        {
            await db.SaveChangesAsync(ct);
        }
        catch (DbUpdateException e) when (e.InnerException is Npgsql.PostgresException
                { SqlState: Npgsql.PostgresErrorCodes.UniqueViolation })
        {
            // Two copies of the same delivery reached this line at the same
            // moment. The check and the insert are separate statements, so
            // the one that lost is the second copy of a message that arrived
            // twice — which is what the stored message id exists to make
            // safe. The tracker has to be cleared before it can be read
            // from again.
            db.ChangeTracker.Clear();
            var first = await db.InstrumentMessages.AsNoTracking()
                .SingleAsync(m => m.InstrumentId == instrument.Id && m.MessageId == messageId, ct);
            return await MessageDtoAsync(first, instrument.Code, true, ct);
        }
        return await MessageDtoAsync(message, instrument.Code, false, ct);
    }

    /// <summary>Link a delivery to the order item it reports on, and say why
    /// when it cannot.</summary>
    private async Task<(Guid?, string?)> MatchAsync(
        Instrument instrument, ParsedInstrumentMessage parsed, CancellationToken ct)
    {
        // Parse returns null for an unreadable number, which is parked the same as an unknown
        // specimen.
        var number = SpecimenNumber.Parse(parsed.SpecimenNo);
        // An unreadable number is parked rather than refused: the message
        // still has to be recorded, and a person can sort out the number.
        if (number == null) return (null, "unknown_specimen");
        var specimen = await db.Specimens.AsNoTracking()
            .SingleOrDefaultAsync(s => s.SpecimenNo == number, ct);
        if (specimen == null) return (null, "unknown_specimen");
        // Only a specimen in status "received" can take a result.
        if (specimen.Status != "received") return (null, "specimen_not_received");
        // A candidate must be on an active specimen link, carry the parsed test code, still be
        // "ordered", and belong to the instrument's own department.
        var matches = await db.SpecimenItems.AsNoTracking()
            .Where(si => si.SpecimenId == specimen.Id && si.Active)
            .Join(db.OrderItems.AsNoTracking(), si => si.OrderItemId, i => i.Id, (si, i) => i)
            .Where(i => i.TestCode == parsed.TestCode &&
                        i.Status == "ordered" &&
                        i.DepartmentId == instrument.DepartmentId)
            .Select(i => i.Id)
            .ToListAsync(ct);
        // Zero matches and several matches both land here. With two ordered items for the same
        // test on one specimen, the code does not guess between them; a person decides.
        if (matches.Count != 1) return (null, "test_not_ordered");
        return (matches[0], null);
    }

    private async Task<InstrumentMessageDto> MessageDtoAsync(
        InstrumentMessage m, string instrumentCode, bool duplicate, CancellationToken ct)
    {
        string? orderNo = null;
        // If no order row is found, orderNo stays null.
        if (m.OrderItemId is Guid item)
            orderNo = await db.OrderItems.AsNoTracking().Where(i => i.Id == item)
                .Join(db.Orders, i => i.OrderId, o => o.Id, (i, o) => o.OrderNo)
                .SingleOrDefaultAsync(ct);
        return Dto(m, instrumentCode, orderNo, duplicate);
    }

    private static InstrumentMessageDto Dto(
        InstrumentMessage m, string instrumentCode, string? orderNo, bool duplicate) => new(
        m.Id, m.InstrumentId, instrumentCode, m.MessageId, m.Raw, m.ReceivedAt,
        m.SpecimenNo, m.TestCode, m.ValueText, m.Status, m.Problem,
        orderNo, duplicate);

    private async Task<Dictionary<Guid, string>> NamesAsync(
        IEnumerable<Guid> ids, CancellationToken ct)
    {
        var distinct = ids.Distinct().ToArray();
        return await db.Users.AsNoTracking().Where(u => distinct.Contains(u.Id))
            .ToDictionaryAsync(u => u.Id, u => u.DisplayName, ct);
    }

    // ---- small helpers ------------------------------------------------

    /// <summary>Seeing QC takes <c>instruments.manage</c>, or
    /// <c>qc.run</c> or <c>qc.manage</c> in the department.</summary>
    private static bool Sees(CurrentUser user, Guid department) =>
        user.Can("instruments.manage") ||
        user.CanIn("qc.run", department) || user.CanIn("qc.manage", department);

    private static void Must(CurrentUser user, string permission, Guid department)
    {
        // Acting needs the named permission in the department. Seeing alone, including through
        // instruments.manage, is not enough.
        if (!user.CanIn(permission, department))
            throw new AuthException("qc_not_your_department", 403);
    }

    /// <summary>
    /// Null, empty or blank input becomes null. Length is counted after trimming, and overlong text
    /// is refused, not cut. With max 3, "  abc  " yields "abc" and "abcd" throws.
    /// </summary>
    private static string? Text(string? value, int max)
    {
        var s = value?.Trim();
        if (string.IsNullOrEmpty(s)) return null;
        if (s.Length > max) throw new AuthException("text_too_long", 400);
        return s;
    }
}
