using System.Runtime.InteropServices;

namespace Lab.Infrastructure.Licensing;

/// <summary>
/// The UUID comes from the firmware's SMBIOS table; an empty string means no usable identifier.
/// </summary>
public static class HardwareId
{
    [DllImport("kernel32.dll", EntryPoint = "GetSystemFirmwareTable", SetLastError = true)]
    private static extern uint GetSystemFirmwareTable(uint provider, uint tableId, [Out] byte[]? buffer, uint size);

    public static string Read()
    {
        if (!OperatingSystem.IsWindows()) return "";
        try
        {
            // A null buffer asks only for the size; a second read of any other size yields no
            // identifier.
            var size = GetSystemFirmwareTable(0x52534D42, 0, null, 0);
            if (size == 0) return "";
            var raw = new byte[(int)size];
            return GetSystemFirmwareTable(0x52534D42, 0, raw, size) == size ? FromRawSmbios(raw) : "";
        }
        catch (Exception exception) when (exception is DllNotFoundException or EntryPointNotFoundException) { return ""; }
    }

    public static string FromRawSmbios(ReadOnlySpan<byte> raw)
    {
        if (raw.Length < 8) return "";
        // The declared length is capped to the bytes after the eight-byte header, so it cannot
        // reach past the buffer.
        var length = (int)Math.Min(BitConverter.ToUInt32(raw.Slice(4, 4)), (uint)(raw.Length - 8));
        var table = raw.Slice(8, length);
        var offset = 0;
        while (offset + 4 <= table.Length)
        {
            int type = table[offset], item = table[offset + 1];
            if (item < 4 || offset + item > table.Length) return "";
            // A type 1 structure of at least 0x19 bytes carries the 16-byte UUID at offset 8.
            if (type == 1 && item >= 0x19) return Usable(table.Slice(offset + 8, 16));
            if (type == 127) return "";
            var next = offset + item;
            while (next + 1 < table.Length && (table[next] != 0 || table[next + 1] != 0)) next++;
            offset = next + 2;
        }
        return "";
    }

    private static string Usable(ReadOnlySpan<byte> uuid)
    {
        // A UUID of one repeated byte identifies nothing.
        if (uuid.IndexOfAnyExcept(uuid[0]) < 0) return "";
        // A placeholder UUID shared by many machines identifies none of them.
        return Convert.ToHexString(uuid) == "03000200040005000006000700080009" ? "" : $"smbios:{Convert.ToHexString(uuid)}";
    }
}
