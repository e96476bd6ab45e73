/*
 * Records a payment of Amount to one supplier on a Day, drawn from "bank" by default, with an
 * optional link to a cash session.
 */
namespace Lab.Domain;

public sealed class SupplierPayment : Entity
{
    public Guid IdempotencyKey { get; set; }
    public string RequestHash { get; set; } = "";
    public string PaymentNo { get; set; } = "";
    public Guid SupplierId { get; set; }
    public decimal Amount { get; set; }
    public string Source { get; set; } = "bank";
    public Guid? CashSessionId { get; set; }
    public string? Note { get; set; }
    public Guid PaidBy { get; set; }
    public DateOnly Day { get; set; }
}
