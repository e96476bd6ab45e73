/*
 * Base for entities: a random Guid id a subclass may replace, timestamps and a version; plus the
 * domain's rule exception.
 */
namespace Lab.Domain;
public abstract class Entity
{
    public Guid Id { get; protected set; } = Guid.NewGuid();
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset UpdatedAt { get; set; }
    public uint Version { get; set; }
}
public sealed class DomainException : Exception
{
    public DomainException(string message) : base(message) { }
}
