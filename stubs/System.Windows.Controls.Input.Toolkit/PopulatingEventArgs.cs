// Stand-in for the WPF Toolkit's PopulatingEventArgs (System.Windows.Controls.Input.Toolkit):
// what AutoCompleteBox's Populating event hands its handlers.
namespace System.Windows.Controls
{
    public class PopulatingEventArgs : RoutedEventArgs
    {
    }
}
