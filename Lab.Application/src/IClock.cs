/*
 * Gives the current time in UTC through an interface that any implementation can supply.
 */
namespace Lab.Application;

public interface IClock
{
    DateTimeOffset UtcNow { get; }
}
