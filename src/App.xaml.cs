using System.Windows;

namespace AnalyzePxeProperties;
/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
}
