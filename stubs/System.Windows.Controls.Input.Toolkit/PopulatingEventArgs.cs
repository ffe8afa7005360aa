// Stand-in for the WPF Toolkit's PopulatingEventArgs (System.Windows.Controls.Input.Toolkit):
// the text that AutoCompleteBox asks suggestions for.
namespace System.Windows.Controls
{
    public class PopulatingEventArgs : RoutedEventArgs
    {
        public PopulatingEventArgs(string parameter)
        {
            Parameter = parameter;
        }

        public string Parameter { get; private set; }
    }
}
