using Lab.Application.Licensing;

namespace Lab.Infrastructure.Licensing;

public interface ILicenseProvider
{
    /// <summary>Huella del laboratorio.</summary>
    string Machine { get; }

    /// <summary>
    /// Readers query status here; critical mutations call EnsureCanRecordAsync before their
    /// transaction, so an unlicensed lab fails before anything is written.
    /// </summary>
    public Task<LicenseStatusDto> StatusAsync(CancellationToken ct);

    /// <summary>Activa una nueva clave. Lanza si la clave no es válida para esta configuración.</summary>
    Task<LicenseStatusDto> ActivateAsync(Guid actor, string key, CancellationToken ct);

    /// <summary>
    /// Lanza si el laboratorio no está licenciado. Pensado para invocarse desde
    /// mutaciones críticas antes de su transacción — no desde los lectores.
    /// </summary>
    Task EnsureCanRecordAsync(CancellationToken ct);
}
