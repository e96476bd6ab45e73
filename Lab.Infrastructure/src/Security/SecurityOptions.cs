/*
 * Settable security limits; unset properties keep their defaults of 5, 12 and 10.
 */
namespace Lab.Infrastructure.Security;

public sealed class SecurityOptions
{
   public int IdleMinutes { get; set; } = 5;
   public int MaxSessionHours { get; set; } = 12;
   public int LoginPermitPerMinute { get; set; } = 10;
}
