/*
 * Immutable snapshot of one QC control: its lot, an expiry flag, optional latest-run fields and
 * today's run count.
 */
namespace Lab.Application.Quality;

public sealed record QcControlStateDto(Guid ControlId, string ComponentCode, string Material, string Level, string LotNo,
    bool Expired, bool? LatestPass, decimal? LatestValue, DateTimeOffset? LatestAt, int RunsToday);
