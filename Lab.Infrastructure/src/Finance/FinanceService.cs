/*
 * Runs the money side of an invoice. It serves invoice reads, prices lines that have no price yet,
 * and records discount and refund requests that a second person must decide. It also takes part
 * payments into the cashier's open cash session and counts receipt prints. Each write stages its
 * row changes, `Billing.Post` journal entries and an `Audit.Add` record on the shared `db`
 * context, and one `SaveChangesAsync` commits them together. Most writes start with
 * `license.EnsureCanRecordAsync`. `OpenCashAsync` must run before `PayAsync` for the same actor,
 * because a payment is refused without an open session.
 */
using System.Linq.Expressions;
using Lab.Application;
using Lab.Application.Finance;
using Lab.Domain;
using Lab.Infrastructure.Licensing;
using Lab.Infrastructure.Security;
using Microsoft.EntityFrameworkCore;
using Npgsql;

namespace Lab.Infrastructure.Finance;

/// <summary>The money truth. A nations "Revenus" block: owing invoices, part payments with balance-due reconciliation,
/// a session-scoped cash drawer, and the second-person discount waiver. Invoices are created at reception (ReceptionService); this service takes the money.
/// <para>Every write here needs an ACTIVE licence, exactly like the
/// work it belongs to: a pharmacy till does not keep serving during a grace day — an expired archive reads, and the money stands still. The read verbs stay open.</para></summary>
public sealed partial class FinanceService(LabDbContext db, IClock clock, ILicenseProvider license)
{
    /// <summary>
    /// Reads without tracking and includes the lines; an unknown id fails with a 404 before any
    /// mapping happens.
    /// </summary>
    public async Task<InvoiceDto> GetAsync(Guid id, CancellationToken ct) =>
        await ToDtoAsync(await db.Invoices.AsNoTracking().Include(i => i.Lines).SingleOrDefaultAsync(i => i.Id == id, ct) ?? throw new AuthException("invoice_not_found", 404), ct);

    /// <summary>Price joins ran without a tariff: accounting prices a line now. Every change is a balanced journal — drawing the line,
    /// the price, and the cash mirror follow the debtor line. The invoice locks: a price moves the gross, so a payment caught up in it
    /// answers twice — structure says &lt;&lt;move first&gt;&gt;.</summary>
    public async Task<InvoiceDto> SetLinePriceAsync(Guid actor, Guid id, Guid lineId, SetLinePriceRequest r, CancellationToken ct)
    {
        // The licence check comes before input validation, so an unlicensed call is refused even
        // when its request is malformed.
        await license.EnsureCanRecordAsync(ct);
        var reason = Reason(r.Reason, "reason_required");
        if (!Price.IsValid(r.Price)) throw new AuthException("price_invalid");
        var invoice = await LoadAsync(id, r.Version, ct);
        var line = invoice.Lines.SingleOrDefault(l => l.Id == lineId) ?? throw new AuthException("invoice_line_not_found", 404);
        if (line.Status != "active") throw new AuthException("invoice_line_cancelled", 409);
        // A null `Price` marks an unpriced line, and a line can be priced only once, so its price
        // is added to `Gross` a single time.
        if (line.Price != null) throw new AuthException("invoice_line_priced", 409);
        var now = clock.UtcNow;
        // Checked with the same `now` that later stamps the journal entry and the audit record.
        await Billing.EnsureOpenAsync(db, now, ct);
        line.Price = r.Price;
        // With a gross of 200 and a price of 150, the gross becomes 350.
        invoice.Gross += r.Price;
        // A zero price still marks the line as priced and counts toward the gross, but posts no
        // journal; a positive price debits receivables and credits revenue for the line's
        // department.
        if (r.Price > 0) Billing.Post(db, now, actor, "charge", invoice.InvoiceNo,
            Billing.Debit(AccountCodes.Receivable, r.Price), Billing.Credit(AccountCodes.TestRevenue, r.Price, line.DepartmentId));
        Audit.Add(db, now, actor, "invoice.line_priced", "Invoice", invoice.InvoiceNo, reason, new { test = line.TestCode, price = r.Price });
        // The price, the new gross, the journal and the audit record are all persisted in this one
        // save.
        await db.SaveChangesAsync(ct);
        return await ToDtoAsync(invoice, ct);
    }

    // ---- the discount waiver: two people, the chain's oldest. The one-pending index holds in Postgres. ----
    public async Task<InvoiceDto> AskDiscountAsync(Guid actor, Guid id, AskDiscountRequest r, CancellationToken ct)
    {
        await license.EnsureCanRecordAsync(ct);
        if (!Money.IsAmount(r.Amount)) throw new AuthException("amount_invalid");
        var reason = Reason(r.Reason, "reason_required");
        var invoice = await LoadAsync(id, r.Version, ct);
        if (Unpriced(invoice)) throw new AuthException("invoice_unpriced", 409);
        if (await db.DiscountRequests.AnyAsync(d => d.InvoiceId == id && d.Status == "pending", ct)) throw new AuthException("discount_pending", 409);
        // The ceiling is gross minus discounts already approved: a gross of 500 with 100 approved
        // allows at most 400.
        if (r.Amount > invoice.Gross - invoice.Discount) throw new AuthException("discount_too_large");
        db.DiscountRequests.Add(new DiscountRequest { InvoiceId = id, Amount = r.Amount, Reason = reason, RequestedBy = actor });
        Touch(invoice);
        Audit.Add(db, clock.UtcNow, actor, "discount.requested", "Invoice", invoice.InvoiceNo, reason, new { amount = r.Amount });
        // Only a violation of the one-pending index becomes `discount_pending`; every other
        // database error propagates unchanged.
        try { await db.SaveChangesAsync(ct); }
        catch (DbUpdateException e) when (e.InnerException is PostgresException { SqlState: PostgresErrorCodes.UniqueViolation, ConstraintName: "IX_discount_requests_one_pending" }) { throw new AuthException("discount_pending", 409); }
        return await ToDtoAsync(invoice, ct);
    }

    /// <summary>
    /// A null or empty status lists requests of every status, newest first.
    /// </summary>
    public async Task<List<DiscountDto>> DiscountsAsync(string? status, int? take, CancellationToken ct)
    {
        // A null `take` gives 100, zero or a negative value gives 1, and 500 gives 300.
        var cap = Math.Clamp(take ?? 100, 1, 300);
        var q = db.DiscountRequests.AsNoTracking();
        if (!string.IsNullOrEmpty(status)) q = q.Where(d => d.Status == status);
        var rows = await q.OrderByDescending(d => d.CreatedAt).Take(cap).ToListAsync(ct);
        var invoices = await InvoiceInfoAsync(rows.Select(d => d.InvoiceId), ct);
        // Requests not yet decided add `Guid.Empty` to the ids passed for name lookup.
        var names = await NamesAsync(rows.Select(d => d.RequestedBy).Concat(rows.Select(d => d.DecidedBy ?? Guid.Empty)), ct);
        // Expects `invoices` to hold an entry for every invoice id among the rows.
        return rows.Select(d => ToDto(d, invoices[d.InvoiceId], names)).ToList();
    }

    public async Task<DiscountDto> DecideDiscountAsync(Guid actor, Guid requestId, DecideRequest r, CancellationToken ct)
    {
        var request = await db.DiscountRequests.SingleOrDefaultAsync(d => d.Id == requestId, ct) ?? throw new AuthException("finance_request_not_found", 404);
        // Makes the version the client read, not the one just loaded, the original value for the
        // update, so a decision made on a stale view does not pass silently.
        db.Entry(request).Property(d => d.Version).OriginalValue = r.Version;
        if (request.Status != "pending") throw new AuthException("finance_request_decided", 409);
        // The requester can never decide their own request; this is the second-person rule.
        if (request.RequestedBy == actor) throw new AuthException("second_person_required", 403);
        // An approval note is optional and capped at 300; a rejection needs a note.
        var note = r.Approve ? Text(r.Note, 300) : Reason(r.Note, "note_required");
        var invoice = await db.Invoices.SingleAsync(i => i.Id == request.InvoiceId, ct);
        var now = clock.UtcNow;
        if (r.Approve)
        {
            // The licence and period checks run only on approval, so a rejection is recorded
            // without them.
            await license.EnsureCanRecordAsync(ct);
            await Billing.EnsureOpenAsync(db, now, ct);
            // re-checked at decision time: the gross moved between askings (a line drawn or a price set tightens the ceiling).
            if (request.Amount > invoice.Gross - invoice.Discount) throw new AuthException("discount_too_large");
            invoice.Discount += request.Amount;
            Billing.Post(db, now, actor, "discount", invoice.InvoiceNo, Billing.Debit(AccountCodes.Discounts, request.Amount), Billing.Credit(AccountCodes.Receivable, request.Amount));
        }
        else Touch(invoice);
        request.Status = r.Approve ? "approved" : "rejected";
        request.DecidedBy = actor;
        request.DecidedAt = now;
        request.DecisionNote = note;
        Audit.Add(db, now, actor, r.Approve ? "discount.approved" : "discount.rejected", "Invoice", invoice.InvoiceNo, note, new { amount = request.Amount });
        await db.SaveChangesAsync(ct);
        // Only the requester and the decider need names for the single returned row.
        var names = await NamesAsync([request.RequestedBy, actor], ct);
        return ToDto(request, (invoice.InvoiceNo, invoice.Gross), names);
    }

    // ---- the part payment: appended under the invoice lock, the code commitment as the double catch; a retry is the stored answer ----
    public async Task<ReceiptDto> PayAsync(Guid actor, Guid id, PayRequest r, CancellationToken ct)
    {
        // The key is what lets a retry get back the stored receipt, so an empty key is refused
        // first.
        if (r.IdempotencyKey == Guid.Empty) throw new AuthException("idempotency_key_missing");
        var hash = Fingerprint(id, r.Amount);
        // A replay is answered before the licence and amount checks, so a retried payment returns
        // its receipt even if those checks would now fail.
        var stored = await ExistingPaymentAsync(r.IdempotencyKey, hash, ct);
        if (stored != null) return stored;
        await license.EnsureCanRecordAsync(ct);
        if (!Money.IsAmount(r.Amount)) throw new AuthException("amount_invalid");
        // The strategy may run the whole lambda again after a transient failure. For that reason,
        // each run clears the tracker and opens its own transaction.
        var strategy = db.Database.CreateExecutionStrategy();
        Guid paymentId;
        try
        {
            paymentId = await strategy.ExecuteAsync(async () =>
            {
                db.ChangeTracker.Clear();
                await using var transaction = await db.Database.BeginTransactionAsync(ct);
                // The session is looked up for the acting cashier inside the transaction; without
                // one the payment is refused.
                var session = await OpenSessionAsync(actor, ct) ?? throw new AuthException("cash_not_open", 409);
                var invoice = await LoadAsync(id, r.Version, ct);
                if (Unpriced(invoice)) throw new AuthException("invoice_unpriced", 409);
                // With a balance of 300, a payment of 350 is refused and one of 300 is accepted.
                if (r.Amount > invoice.Balance) throw new AuthException("amount_more_than_owed");
                var now = clock.UtcNow;
                await Billing.EnsureOpenAsync(db, now, ct);
                invoice.Paid += r.Amount;
                TouchCash(session);
                // `BalanceAfter` stores `invoice.Balance` read after `Paid` has been raised, and
                // the receipt number is drawn inside the transaction.
                var payment = new Payment { ReceiptNo = await NextNumberAsync("R", ct), InvoiceId = id, CashSessionId = session.Id, Amount = r.Amount, BalanceAfter = invoice.Balance, ReceivedBy = actor, IdempotencyKey = r.IdempotencyKey, RequestHash = hash };
                db.Payments.Add(payment);
                db.CashMovements.Add(new CashMovement { CashSessionId = session.Id, Kind = "payment", SourceId = payment.Id, Amount = r.Amount, At = now });
                // the till's entry follows the debtor line.
                Billing.Post(db, now, actor, "payment", payment.ReceiptNo, Billing.Debit(AccountCodes.Cash, r.Amount), Billing.Credit(AccountCodes.Receivable, r.Amount));
                Audit.Add(db, now, actor, "payment.received", "Invoice", invoice.InvoiceNo, null, new { receipt = payment.ReceiptNo, amount = r.Amount });
                await db.SaveChangesAsync(ct);
                await transaction.CommitAsync(ct);
                return payment.Id;
            });
            return await ReceiptAsync(paymentId, ct);
        }
        catch (DbUpdateException e) when (e.InnerException is PostgresException { SqlState: PostgresErrorCodes.UniqueViolation, ConstraintName: "IX_payments_IdempotencyKey" })
        {
            db.ChangeTracker.Clear();
            var existing = await ExistingPaymentAsync(r.IdempotencyKey, hash, ct);
            if (existing != null) return existing;
            // If the re-read finds no matching stored payment, the original database error is
            // rethrown.
            throw;
        }
    }

    /// <summary>A reprint in social hours — registered. The body never asks: walk-in receipts refuse ?copy=.</summary>
    public async Task<int> PrintedAsync(Guid actor, Guid paymentId, CancellationToken ct)
    {
        // An unknown payment fails with the same 404 code the request-deciding methods use.
        var payment = await db.Payments.AsNoTracking().SingleOrDefaultAsync(p => p.Id == paymentId, ct) ?? throw new AuthException("finance_request_not_found", 404);
        // Counting before inserting makes the first print return 1 and audit as `receipt.printed`;
        // later prints audit as `reprinted`.
        var before = await db.ReceiptPrints.CountAsync(p => p.PaymentId == paymentId, ct);
        var at = clock.UtcNow;
        db.ReceiptPrints.Add(new ReceiptPrint { PaymentId = paymentId, By = actor, At = at });
        Audit.Add(db, at, actor, before == 0 ? "receipt.printed" : "receipt.reprinted", "Payment", payment.ReceiptNo);
        // No licence check guards this write.
        await db.SaveChangesAsync(ct);
        return before + 1;
    }

    // ---- reversal by credit note (void and refund leave no trace, so neither corrects an invoice) ----
    public async Task<InvoiceDto> AskRefundAsync(Guid actor, Guid id, AskRefundRequest r, CancellationToken ct)
    {
        await license.EnsureCanRecordAsync(ct);
        if (!Money.IsAmount(r.Amount)) throw new AuthException("amount_invalid");
        var reason = Reason(r.Reason, "reason_required");
        var invoice = await LoadAsync(id, r.Version, ct);
        if (r.Amount > await RefundableAsync(invoice, null, ct)) throw new AuthException("refund_too_large");
        // Asking records only the request; no journal, cash movement or amount change happens
        // until it is decided.
        db.Refunds.Add(new Refund { InvoiceId = id, Amount = r.Amount, Reason = reason, RequestedBy = actor });
        Touch(invoice);
        Audit.Add(db, clock.UtcNow, actor, "refund.requested", "Invoice", invoice.InvoiceNo, reason, new { amount = r.Amount });
        await db.SaveChangesAsync(ct);
        return await ToDtoAsync(invoice, ct);
    }

    public async Task<List<RefundDto>> RefundsAsync(string? status, int? take, CancellationToken ct)
    {
        var cap = Math.Clamp(take ?? 100, 1, 300);
        var q = db.Refunds.AsNoTracking();
        if (!string.IsNullOrEmpty(status)) q = q.Where(x => x.Status == status);
        var rows = await q.OrderByDescending(x => x.CreatedAt).Take(cap).ToListAsync(ct);
        var invoices = await InvoiceInfoAsync(rows.Select(x => x.InvoiceId), ct);
        // Each refund adds its requester, decider and payer, using `Guid.Empty` for the ones not
        // yet set.
        var names = await NamesAsync(rows.SelectMany(x => new[] { x.RequestedBy, x.DecidedBy ?? Guid.Empty, x.PaidBy ?? Guid.Empty }), ct);
        // Only the invoice number, the first item of the invoice info, goes into the refund row.
        return rows.Select(x => ToDto(x, invoices[x.InvoiceId].Item1, names)).ToList();
    }

    public async Task<RefundDto> DecideRefundAsync(Guid actor, Guid refundId, DecideRequest r, CancellationToken ct)
    {
        var refund = await db.Refunds.SingleOrDefaultAsync(x => x.Id == refundId, ct) ?? throw new AuthException("finance_request_not_found", 404);
        // Same stale-version rule as for discounts: the client's version becomes the original
        // value for the update.
        db.Entry(refund).Property(x => x.Version).OriginalValue = r.Version;
        if (refund.Status != "pending") throw new AuthException("finance_request_decided", 409);
        if (refund.RequestedBy == actor) throw new AuthException("second_person_required", 403);
        var note = r.Approve ? Text(r.Note, 300) : Reason(r.Note, "note_required");
        var invoice = await db.Invoices.SingleAsync(i => i.Id == refund.InvoiceId, ct);
        // The ceiling is re-checked only on approval, passing this refund's id to
        // `RefundableAsync`.
        if (r.Approve && refund.Amount > await RefundableAsync(invoice, refund.Id, ct)) throw new AuthException("refund_too_large");
        var now = clock.UtcNow;
        // A decision changes only the request's state and the invoice's touch; it posts no
        // journal, and no licence check runs in this method.
        refund.Status = r.Approve ? "approved" : "rejected";
        refund.DecidedBy = actor;
        refund.DecidedAt = now;
        refund.DecisionNote = note;
        Touch(invoice);
        Audit.Add(db, now, actor, r.Approve ? "refund.approved" : "refund.rejected", "Invoice", invoice.InvoiceNo, note, new { amount = refund.Amount });
        await db.SaveChangesAsync(ct);
        var names = await NamesAsync([refund.RequestedBy, actor], ct);
        return ToDto(refund, invoice.InvoiceNo, names);
    }

    // ---------------- the cash drawer: sessions per agent per window, keyed to the finance window + the diem ----------------
    public async Task<CashStateDto> CurrentCashAsync(Guid actor, CancellationToken ct) =>
        new((await OpenSessionAsync(actor, ct)) is { } s ? await GetAsync(s, ct) : null);

    public async Task<CashSessionDto> OpenCashAsync(Guid actor, OpenCashRequest r, CancellationToken ct)
    {
        await license.EnsureCanRecordAsync(ct);
        // The opening balance is validated with `Money.IsCount`, while payments use
        // `Money.IsAmount`.
        if (!Money.IsCount(r.OpeningBalance)) throw new AuthException("amount_invalid");
        if (await OpenSessionAsync(actor, ct) != null) throw new AuthException("cash_already_open", 409);
        var now = clock.UtcNow;
        var session = new CashSession { CashierId = actor, OpeningBalance = r.OpeningBalance, OpenedAt = now };
        db.CashSessions.Add(session);
        Audit.Add(db, now, actor, "cash.opened", "CashSession", session.Id.ToString(), null, new { opening = r.OpeningBalance });
        try { await db.SaveChangesAsync(ct); }
        catch (DbUpdateException e) when (e.InnerException is PostgresException { SqlState: PostgresErrorCodes.UniqueViolation, ConstraintName: "IX_cash_sessions_one_open" }) { throw new AuthException("cash_already_open", 409); }
        // The session is read back through the same mapping used by `CurrentCashAsync`.
        return await GetAsync(session, ct);
    }
}
