// Stand-in for the WPF Toolkit's PopulatingEventHandler (System.Windows.Controls.Input.Toolkit).
namespace System.Windows.Controls
{
    public delegate void PopulatingEventHandler(object sender, PopulatingEventArgs e);
}
