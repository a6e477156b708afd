// Stand-in for the maker's PXE reader, which can't be had here: only the members that Analyze PXE
// Properties calls. Here a PXE is a zip archive holding one *.mcproj project and its *.mc
// procedure files.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Fluke.Calibration.Metcal;

public class Pxe : IDisposable
{
    private readonly ZipArchive _archive;

    /// <summary>
    /// Throws where the file is not a zip archive.
    /// </summary>
    public Pxe(string path) => _archive = ZipFile.OpenRead(path);

    /// <summary>
    /// Entry names of the .mc procedure files, as the project's Compile items name them.
    /// </summary>
    public List<string> FilesMc => (from e in _archive.Entries where e.FullName.EndsWith(".mc", StringComparison.OrdinalIgnoreCase) select e.FullName).ToList();

    /// <summary>
    /// A copy of the .mcproj in memory, or null where the archive holds none.
    /// </summary>
    public Stream OpenMcProj()
    {
        var entry = _archive.Entries.FirstOrDefault(e => e.FullName.EndsWith(".mcproj", StringComparison.OrdinalIgnoreCase));
        return entry is null ? null : new MemoryStream(ReadEntry(entry));
    }

    public byte[] ReadMc(string name) => ReadEntry(_archive.GetEntry(name) ?? throw new FileNotFoundException($"'{name}' is not in the PXE", name));

    public void Dispose() => _archive.Dispose();

    private static byte[] ReadEntry(ZipArchiveEntry entry)
    {
        using var stream = entry.Open();
        MemoryStream mem = new();
        stream.CopyTo(mem);
        return mem.ToArray();
    }
}
