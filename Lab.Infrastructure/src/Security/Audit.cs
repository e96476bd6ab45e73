/*
 * Stages an audit event by adding it to db.AuditEvents; nothing here saves the context, so the
 * caller decides when it is written.
 */
using System.Text.Json;
using Lab.Domain;

namespace Lab.Infrastructure.Security;

public static class Audit
{
   /// <summary>
   /// Serializes changes to JSON with default options; a null changes leaves Changes null instead
   /// of the JSON text "null".
   /// </summary>
   public static void Add(
      LabDbContext db,
      DateTimeOffset now,
      Guid? actor,
      string action,
      string entity,
      string? entityId,
      string? reason = null,
      object? changes = null) =>
      db.AuditEvents.Add(new AuditEvent
      {
         OccurredAt = now,
         ActorUserId = actor,
         Action = action,
         Entity = entity,
         EntityId = entityId,
         Reason = reason,
         Changes = changes is null ? null : JsonSerializer.Serialize(changes),
      });
}
