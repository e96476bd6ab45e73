using Lab.Domain;
using Lab.Infrastructure.Security;
using Microsoft.EntityFrameworkCore;

namespace Lab.Infrastructure.Finance;

/// <summary>
/// The money rules, in one place rather than in each workflow, because the rule "charge
/// is what leaves a free draw free" is exactly the sort that drifts across four copies.
/// </summary>
public static class Billing
{
    /// <summary>
    /// Brings the invoice for an order in line with its analyses: invoiced, dropped or
    /// the order taken away — and journals every change, because a bill is final the
    /// moment it is issued and only a reversal undoes it. Called from every place where
    /// the order or one of its analyses changes, so the bill never shows an analysis the
    /// laboratory dropped. Not saved — the caller writes the changes it made around this,
    /// as every other workflow here does.
    /// </summary>
    public static async Task<Invoice> SyncAsync(LabDbContext db, DateTimeOffset now, Guid? actor,
        Order order, IEnumerable<OrderItem> items, CancellationToken ct)
    {
        // Each order has at most one invoice; a second would make SingleOrDefault throw. A new
        // invoice takes the order number as its invoice number.
        var invoice = await db.Invoices.Include(i => i.Lines).SingleOrDefaultAsync(i => i.OrderId == order.Id, ct);
        if (invoice is null)
        {
            invoice = new Invoice { InvoiceNo = order.OrderNo, OrderId = order.Id, PatientId = order.PatientId };
            db.Invoices.Add(invoice);
        }

        var lines = invoice.Lines.ToList();
        var charges = new Dictionary<Guid, decimal>();
        var reversals = new Dictionary<Guid, decimal>();

        // Each analysis is taken once, so one passed twice is not charged twice.
        foreach (var item in items.DistinctBy(i => i.Id))
        {
            // A line counts as billable only while both the order and the analysis are live.
            var active = order.Status == "active" && item.Status == "ordered";
            // There is at most one line per analysis; a second would make SingleOrDefault throw.
            var line = lines.SingleOrDefault(l => l.OrderItemId == item.Id);

            if (line is null)
            {
                line = new InvoiceLine
                {
                    InvoiceId = invoice.Id,
                    OrderItemId = item.Id,
                    DepartmentId = item.DepartmentId,
                    TestCode = item.TestCode,
                    TestName = item.TestName,
                    Price = item.Price,
                    Status = active ? "active" : "cancelled"
                };
                db.InvoiceLines.Add(line);
                // The new line is added here so that Gross below includes it.
                lines.Add(line);
                // Only an active line with a positive price is charged. A line created already
                // cancelled, or with a free or missing price, posts nothing.
                if (active && line.Price is { } start && start > 0) Add(charges, line.DepartmentId, start);
            }
            else if (!active && line.Status == "active")
            {
                // The sample was refused by mistake. The bill follows the laboratory's
                // work, not the other way round: the money the analysis earned its
                // section comes back off that account — which is why the charge carries
                // the section. Keeping it, or crediting the organisation's account with
                // it, would quietly leave every sample it had ever actually taken
                // unaccounted in the section's revenue, forever.
                line.Status = "cancelled";
                if (line.Price is { } back && back > 0) Add(reversals, line.DepartmentId, back);
            }
        }

        // A missing price counts as zero in the gross.
        invoice.Gross = lines.Where(l => l.Status == "active").Sum(l => l.Price ?? 0m);

        var postings = new List<JournalLine>();
        if (charges.Count > 0)
        {
            // The charge carries its section, so the statement can be broken down by
            // the money each one's work brought in — the organisation's account does
            // not.
            postings.Add(Debit(AccountCodes.Receivable, charges.Values.Sum()));
            // The total is debited once and credited per section. For example, charges {A: 10, B:
            // 15} post a debit of 25 on 1100 and credits of 10 (A) and 15 (B) on 4000.
            postings.AddRange(charges.Select(c => Credit(AccountCodes.TestRevenue, c.Value, c.Key)));
        }
        if (reversals.Count > 0)
        {
            postings.AddRange(reversals.Select(c => Debit(AccountCodes.TestRevenue, c.Value, c.Key)));
            postings.Add(Credit(AccountCodes.Receivable, reversals.Values.Sum()));
        }

        // A discount above the gross would credit the patient account on a bill that
        // was never charged. The remission is trimmed to what was charged and the
        // heading reads nought, rather than refusing the whole correction of a line
        // the bill should show as its work.
        if (invoice.Discount > invoice.Gross)
        {
            // For example, a discount of 30 against a gross of 25 trims 5, and the discount
            // becomes 25.
            var trimmed = invoice.Discount - invoice.Gross;
            invoice.Discount = invoice.Gross;
            postings.Add(Debit(AccountCodes.Receivable, trimmed));
            postings.Add(Credit(AccountCodes.Discounts, trimmed));
        }

        // Charges, reversals and the trim go into one posting, which Post checks for balance.
        if (postings.Count > 0) Post(db, now, actor, "charge", invoice.InvoiceNo, postings);
        return invoice;
    }

    /// <summary>
    /// Writes a journal posting. A posting whose debits and credits do not balance — or
    /// which has one empty side — would corrupt every report it ever enters, so it is
    /// refused here rather than trusted to the caller.
    /// </summary>
    public static void Post(LabDbContext db, DateTimeOffset now, Guid? actor, string kind, string? reference, params IReadOnlyCollection<JournalLine> lines)
    {
        var balanced = lines.Sum(l => l.Debit) == lines.Sum(l => l.Credit);
        // Every line needs exactly one positive side and no negative side. A zero-amount line is
        // therefore refused.
        var oneSided = lines.All(l => (l.Debit > 0) != (l.Credit > 0) && l.Debit >= 0 && l.Credit >= 0);
        if (lines.Count < 2 || !balanced || !oneSided)
            throw new InvalidOperationException("A journal posting must have two or more one-sided lines whose debits equal their credits.");

        db.JournalEntries.Add(new JournalEntry
        {
            Day = LabCalendar.Day(now),
            At = now,
            Kind = kind,
            Reference = reference,
            CreatedBy = actor,
            Lines = [.. lines]
        });
    }

    public static JournalLine Debit(string account, decimal amount, Guid? department = null) =>
        new() { AccountCode = account, Debit = amount, DepartmentId = department };

    public static JournalLine Credit(string account, decimal amount, Guid? department = null) =>
        new() { AccountCode = account, Credit = amount, DepartmentId = department };

    /// <summary>
    /// Handing money over and writing a day off are decisions already made — a posting
    /// after the cut-off would change a total somebody has carried over from, and a cash
    /// session nobody has counted in yet. Locking a month off is the way a period is
    /// closed; entering money anyway would be the money taking the lock away again.
    /// </summary>
    public static async Task EnsureOpenAsync(LabDbContext db, DateTimeOffset now, CancellationToken ct)
    {
        var day = LabCalendar.Day(now);
        // Locks are keyed by the first day of the month.
        var month = new DateOnly(day.Year, day.Month, 1);
        if (await db.FinancePeriodLocks.AnyAsync(l => l.Month == month, ct))
            throw new AuthException("period_locked", 409);
    }

    /// <summary>
    /// Amounts accumulate per section, starting from zero.
    /// </summary>
    private static void Add(Dictionary<Guid, decimal> sums, Guid key, decimal amount) =>
        sums[key] = sums.GetValueOrDefault(key) + amount;
}
