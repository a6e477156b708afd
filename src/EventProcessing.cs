using System.Windows.Threading;

namespace AnalyzePxeProperties;
public static class EventProcessing
{
    /// <summary>
    /// Runs the dispatcher's pending work, down to background priority, so bindings, rendering and
    /// clicks are handled while a loop holds the UI thread.
    /// </summary>
    public static void WpfDoEvents()
    {
        DispatcherFrame frame = new();
        Dispatcher.CurrentDispatcher.InvokeAsync(() => frame.Continue = false, DispatcherPriority.Background);
        Dispatcher.PushFrame(frame);
    }
}
