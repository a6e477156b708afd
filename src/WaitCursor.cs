using System;
using System.Windows.Input;

namespace AnalyzePxeProperties;
/// <summary>
/// Shows the wait cursor while it lives; Dispose puts the previous cursor back.
/// </summary>
public sealed class WaitCursor : IDisposable
{
    private readonly Cursor _previousCursor;

    public WaitCursor()
    {
        _previousCursor = Mouse.OverrideCursor;
        Mouse.OverrideCursor = Cursors.Wait;
    }

    public void Dispose() => Mouse.OverrideCursor = _previousCursor;
}
