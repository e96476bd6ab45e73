using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text.Json;

namespace Lab.Infrastructure.Backup;

/// <summary>
/// The backup file, in its own format: a fixed start, a small text
/// description, and then the dump in sealed boxes.
///
/// Each box is sealed together with the description and its own place in the
/// file. A changed or missing byte is noticed at once, and no part of a bad
/// file is let out.
///
/// The description carries the backup key, put away behind a password. Opening
/// that key with the password gives what opens the boxes.
/// </summary>
public static class BackupFile
{
    public const int Format = 1;
    public const int ChunkSize = 1024 * 1024;
    public const string Extension = ".sdlbak";

    const int MaxHeader = 64 * 1024;
    const byte DataChunk = 0;
    const byte ManifestChunk = 1;
    /// <summary>
    /// This is also the number of hex characters kept for a key id. Changing it changes every
    /// KeyIdOf, and older headers then fail the id check.
    /// </summary>
    const int TagSize = 16;

    static readonly byte[] Magic = "SDLBAK01"u8.ToArray();
    /// <summary>
    /// This is fed into key derivation, so a different label gives a different AES key and no
    /// earlier file opens.
    /// </summary>
    static readonly byte[] Label = "ShowDayLab.Backup.v1"u8.ToArray();

    // Strong on purpose: slowing one opening a little costs nothing, and it
    // makes guessing the password slow.
    static readonly PbeParameters Pbe = new(
        PbeEncryptionAlgorithm.Aes256Cbc, HashAlgorithmName.SHA256, 600_000);

    public static BackupKey NewKey(string password)
    {
        using var key = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
        var publicKey = key.ExportSubjectPublicKeyInfo();
        return new BackupKey(publicKey, key.ExportEncryptedPkcs8PrivateKey(password, Pbe),
            KeyIdOf(publicKey));
    }

    /// <summary>A key's identifier, computed in one place only.</summary>
    public static string KeyIdOf(byte[] publicKey) =>
        Convert.ToHexString(SHA256.HashData(publicKey))[..TagSize];

    /// <summary>
    /// Puts the same key away behind another password. The key itself does not
    /// change.
    /// </summary>
    public static byte[] Reseal(byte[] sealedKey, byte[] publicKey, string current, string next)
    {
        // Files already written keep the sealed key copied into their header. They go on opening
        // with the password in use when they were written.
        using var key = Open(sealedKey, publicKey, current);
        return key.ExportEncryptedPkcs8PrivateKey(next, Pbe);
    }

    /// <summary>Tells whether a password is the one a key is put away with.</summary>
    public static bool Opens(byte[] sealedKey, byte[] publicKey, string password)
    {
        try
        {
            // Only a wrong password gives false. A key that opens but does not match its public
            // part still throws.
            using var _ = Open(sealedKey, publicKey, password);
            return true;
        }
        catch (BackupPasswordException) { return false; }
    }

    /// <summary>The key, out of its box, checked against the one public part of it.</summary>
    static ECDiffieHellman Open(byte[] sealedKey, byte[] publicKey, string password)
    {
        var key = ECDiffieHellman.Create();
        try
        {
            // A wrong password and a damaged sealed key both fail here, and both are reported as a
            // wrong password.
            key.ImportEncryptedPkcs8PrivateKey(password, sealedKey, out _);
        }
        catch (CryptographicException)
        {
            key.Dispose();
            throw new BackupPasswordException();
        }
        // The private key inside must be the one the public part comes from.
        if (!CryptographicOperations.FixedTimeEquals(key.ExportSubjectPublicKeyInfo(), publicKey))
        {
            key.Dispose();
            throw new BackupDamagedException("The key inside the backup does not match it.");
        }
        return key;
    }

    /// <summary>
    /// Writes the file. The database dump is read in and sealed one box at a
    /// time, so the whole of it is never held in memory at once.
    /// </summary>
    public static async Task WriteAsync(Stream output, BackupKey key, DateTimeOffset at,
        Func<long, string, BackupManifest> manifest, Stream dump, CancellationToken ct)
    {
        using var ephemeral = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
        using var recipient = ECDiffieHellman.Create();
        recipient.ImportSubjectPublicKeyInfo(key.PublicKey, out _);
        // A fresh ephemeral key gives every file its own AES key. That is what lets box nonces
        // restart at zero in each file without a key and nonce ever meeting twice. The reader
        // derives the same key from the private key and the ephemeral public part in the header.
        var aesKey = ephemeral.DeriveKeyFromHash(recipient.PublicKey,
            HashAlgorithmName.SHA256, Label, null);
        try
        {
            var head = new BackupHeader(Format, at, key.KeyId, key.PublicKey, key.SealedPrivateKey,
                ephemeral.ExportSubjectPublicKeyInfo());
            var headerBytes = JsonSerializer.SerializeToUtf8Bytes(head, JsonSerializerOptions.Web);

            var lengthBytes = new byte[4];
            BinaryPrimitives.WriteInt32LittleEndian(lengthBytes, headerBytes.Length);
            await output.WriteAsync(Magic, ct);
            await output.WriteAsync(lengthBytes, ct);
            await output.WriteAsync(headerBytes, ct);

            var bound = HeaderHash(lengthBytes, headerBytes);
            using var aes = new AesGcm(aesKey, TagSize);
            using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
            var plain = new byte[ChunkSize];
            var cipher = new byte[ChunkSize];
            var tag = new byte[TagSize];
            long index = 0, total = 0;

            int read;
            do
            {
                // FillAsync returns a short buffer only at the end of the dump, so only the last
                // data box is short. A dump that is an exact multiple of ChunkSize ends on a zero
                // read with no empty box. An empty dump gives only the manifest box, at index 0.
                read = await FillAsync(dump, plain, ct);
                if (read == 0) break;
                hash.AppendData(plain, 0, read);
                total += read;
                await WriteChunkAsync(output, aes, bound, index++, DataChunk,
                    plain.AsMemory(0, read), cipher, tag, ct);
            }
            while (read == plain.Length);

            var dumpSha256 = Convert.ToHexString(hash.GetHashAndReset());
            // This is uppercase hex, the same form ReadAsync compares with an ordinal match.
            var manifestBytes = JsonSerializer.SerializeToUtf8Bytes(manifest(total, dumpSha256),
                JsonSerializerOptions.Web);
            await WriteChunkAsync(output, aes, bound, index, ManifestChunk, manifestBytes,
                new byte[manifestBytes.Length], tag, ct);
            CryptographicOperations.ZeroMemory(plain);
        }
        finally
        {
            CryptographicOperations.ZeroMemory(aesKey);
        }
    }

    static async Task WriteChunkAsync(Stream output, AesGcm aes, byte[] bound, long index,
        byte kind, ReadOnlyMemory<byte> plain, byte[] cipher, byte[] tag,
        CancellationToken ct)
    {
        // Each box is kind, a 4-byte little-endian length, the ciphertext and a 16-byte tag. A
        // full box is 5 + 1,048,576 + 16 = 1,048,597 bytes. The kind is in the AAD, and a changed
        // length misaligns the ciphertext and tag, so the box fails.
        var prefix = new byte[1 + 4];
        prefix[0] = kind;
        BinaryPrimitives.WriteInt32LittleEndian(prefix.AsSpan(1), plain.Length);
        aes.Encrypt(Nonce(index), plain.Span, cipher.AsSpan(0, plain.Length),
            tag, Aad(bound, index, kind));

        await output.WriteAsync(prefix, ct);
        await output.WriteAsync(cipher.AsMemory(0, plain.Length), ct);
        await output.WriteAsync(tag, ct);
    }

    /// <summary>A backup's description, read without changing the file.</summary>
    public static async Task<BackupHeader> ReadHeaderAsync(Stream input, CancellationToken ct) =>
        (await HeaderAsync(input, ct)).Header;

    /// <summary>
    /// The description, at the front, with what it was bound to. Every box is
    /// bound to the whole description. A description changed by so much as a
    /// space shows at the first box and is refused before a byte is used.
    /// </summary>
    static async Task<(BackupHeader Header, byte[] Bound)> HeaderAsync(Stream input,
        CancellationToken ct)
    {
        var magic = new byte[Magic.Length];
        var lengthBytes = new byte[4];
        if (!await ExactAsync(input, magic, ct) || !magic.AsSpan().SequenceEqual(Magic))
            throw new BackupDamagedException("Not a ShowDay Lab backup.");
        if (!await ExactAsync(input, lengthBytes, ct))
            throw new BackupDamagedException("Cut short.");
        var length = BinaryPrimitives.ReadInt32LittleEndian(lengthBytes);
        if (length <= 0 || length > MaxHeader) throw new BackupDamagedException("Bad header.");

        var headerBytes = new byte[length];
        if (!await ExactAsync(input, headerBytes, ct))
            throw new BackupDamagedException("Cut short.");
        BackupHeader? header;
        try
        {
            header = JsonSerializer.Deserialize<BackupHeader>(headerBytes, JsonSerializerOptions.Web);
        }
        catch (JsonException)
        {
            throw new BackupDamagedException("Bad header.");
        }
        // A header whose id or public key was edited is refused here, before any password is
        // tried.
        if (header is null || header.Format != Format || header.PublicKey is not { Length: > 0 }
            || header.SealedPrivateKey is not { Length: > 0 } || header.Ephemeral is not { Length: > 0 }
            || KeyIdOf(header.PublicKey) != header.KeyId)
            throw new BackupDamagedException("Bad header.");
        return (header, HeaderHash(lengthBytes, headerBytes));
    }

    /// <summary>
    /// Reads the file back, opens each box as it comes, and gives the dump out.
    /// A box is given out only after it has passed its check.
    /// </summary>
    public static async Task<BackupManifest> ReadAsync(Stream input, string password,
        Stream? dumpOut, CancellationToken ct)
    {
        var (head, bound) = await HeaderAsync(input, ct);
        using var key = Open(head.SealedPrivateKey, head.PublicKey, password);
        using var ephemeral = ECDiffieHellman.Create();
        try
        {
            ephemeral.ImportSubjectPublicKeyInfo(head.Ephemeral, out _);
        }
        catch (CryptographicException)
        {
            throw new BackupDamagedException("Bad header.");
        }
        var aesKey = key.DeriveKeyFromHash(ephemeral.PublicKey,
            HashAlgorithmName.SHA256, Label, null);
        try
        {
            using var aes = new AesGcm(aesKey, TagSize);
            using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
            var prefix = new byte[5];
            var cipher = new byte[ChunkSize];
            var plain = new byte[ChunkSize];
            var tag = new byte[TagSize];
            long index = 0, total = 0;
            int length;

            while (true)
            {
                // A file cut at a box boundary, with the manifest box gone, ends here.
                if (!await ExactAsync(input, prefix, ct)) throw new BackupDamagedException("Cut short.");
                var kind = prefix[0];
                length = BinaryPrimitives.ReadInt32LittleEndian(prefix.AsSpan(1));
                // The writer never makes a box over ChunkSize, and refusing larger lengths keeps a
                // changed prefix inside the buffers. This also caps the manifest JSON at
                // ChunkSize.
                if (kind is not (DataChunk or ManifestChunk) || length < 0 || length > ChunkSize)
                    throw new BackupDamagedException("Bad chunk.");
                if (!await ExactAsync(input, cipher.AsMemory(0, length), ct)
                    || !await ExactAsync(input, tag, ct))
                    throw new BackupDamagedException("Cut short.");

                try
                {
                    aes.Decrypt(Nonce(index), cipher.AsSpan(0, length), tag,
                        plain.AsSpan(0, length), Aad(bound, index, kind));
                }
                catch (CryptographicException)
                {
                    throw new BackupDamagedException("A part of the backup was changed.");
                }
                index++;

                // The manifest box ends the loop wherever it falls, and a box after it trips the
                // extra-data check. `length` keeps the manifest's size for parsing.
                if (kind == ManifestChunk) break;

                hash.AppendData(plain, 0, length);
                total += length;
                // Each box goes out once its tag passes. The total and the hash are checked only
                // after the last box, so dumpOut may already hold every box when a mismatch is
                // found.
                if (dumpOut is not null)
                    await dumpOut.WriteAsync(plain.AsMemory(0, length), ct);
            }

            BackupManifest? manifest;
            try
            {
                manifest = JsonSerializer.Deserialize<BackupManifest>(plain.AsSpan(0, length),
                    JsonSerializerOptions.Web);
            }
            catch (JsonException)
            {
                throw new BackupDamagedException("Bad manifest.");
            }
            if (manifest is null) throw new BackupDamagedException("Bad manifest.");

            // Nothing should come after the last sealed box.
            if (await input.ReadAsync(new byte[1], ct) != 0)
                throw new BackupDamagedException("Extra data after the end.");

            if (manifest.DumpBytes != total
                || !string.Equals(manifest.DumpSha256, Convert.ToHexString(hash.GetHashAndReset()),
                    StringComparison.Ordinal))
                throw new BackupDamagedException("The database copy does not match its manifest.");

            CryptographicOperations.ZeroMemory(plain);
            return manifest;
        }
        finally
        {
            CryptographicOperations.ZeroMemory(aesKey);
        }
    }

    /// <summary>
    /// A whole file's own check, read from the copy itself. The header is part
    /// of these bytes, so a change to it changes this.
    /// </summary>
    public static async Task<string> HashFileAsync(string path, CancellationToken ct)
    {
        const int bufferSize = 64 * 1024;
        await using var file = new FileStream(path, FileMode.Open, FileAccess.Read,
            FileShare.Read, bufferSize, FileOptions.SequentialScan | FileOptions.Asynchronous);
        return Convert.ToHexString(await SHA256.HashDataAsync(file, ct));
    }

    /// <summary>
    /// What every box is sealed together with: the fixed start, the length of the
    /// description and its bytes, in the order they come in. A changed
    /// description changes this, so no box opens under it.
    /// </summary>
    static byte[] HeaderHash(byte[] lengthBytes, byte[] headerBytes)
    {
        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        hash.AppendData(Magic);
        hash.AppendData(lengthBytes);
        hash.AppendData(headerBytes);
        return hash.GetHashAndReset();
    }

    /// <summary>
    /// Twelve bytes: four zeros, then the box index big-endian. Index 2 gives eleven zero bytes and
    /// then 02. It is unique only under one file's key.
    /// </summary>
    static byte[] Nonce(long index)
    {
        var nonce = new byte[12];
        BinaryPrimitives.WriteInt64BigEndian(nonce.AsSpan(4), index);
        return nonce;
    }

    /// <summary>
    /// The header hash (32 bytes), the index (8 bytes, big-endian) and the kind (1 byte) make 41
    /// bytes. Because index and kind are here, a box that is moved, repeated or relabelled from
    /// data to manifest fails to open.
    /// </summary>
    static byte[] Aad(byte[] bound, long index, byte kind)
    {
        var aad = new byte[bound.Length + 8 + 1];
        bound.CopyTo(aad, 0);
        BinaryPrimitives.WriteInt64BigEndian(aad.AsSpan(bound.Length), index);
        aad[^1] = kind;
        return aad;
    }

    static async Task<int> FillAsync(Stream input, byte[] buffer, CancellationToken ct)
    {
        int filled = 0;
        while (filled < buffer.Length)
        {
            var read = await input.ReadAsync(buffer.AsMemory(filled), ct);
            if (read == 0) break;
            filled += read;
        }
        return filled;
    }

    static Task<bool> ExactAsync(Stream input, byte[] buffer, CancellationToken ct) =>
        ExactAsync(input, buffer.AsMemory(), ct);

    /// <summary>
    /// A read may return fewer bytes than asked for. An early end gives false, which callers treat
    /// as cut short.
    /// </summary>
    static async Task<bool> ExactAsync(Stream input, Memory<byte> buffer, CancellationToken ct)
    {
        int filled = 0;
        while (filled < buffer.Length)
        {
            var read = await input.ReadAsync(buffer[filled..], ct);
            if (read == 0) return false;
            filled += read;
        }
        return true;
    }
}
