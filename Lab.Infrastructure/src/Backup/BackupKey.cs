using System.Security.Cryptography;
using System.Text.Json;
using Lab.Application;
using Lab.Application.Backup;
using Lab.Domain;
using Microsoft.EntityFrameworkCore;

namespace Lab.Infrastructure.Backup;

/// <param name="SealedPrivateKey">The private key, sealed.</param>
public sealed record BackupKey(byte[] PublicKey, byte[] SealedPrivateKey, string KeyId);
