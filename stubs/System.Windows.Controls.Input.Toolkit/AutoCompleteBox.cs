// Stand-in for the WPF Toolkit's AutoCompleteBox (System.Windows.Controls.Input.Toolkit), which no
// package registry serves: an editable combo box that raises Populating as the user types and drops
// down the suggestions that the handler hands back through ItemsSource and PopulateComplete().
namespace System.Windows.Controls
{
    using System.Windows.Controls.Primitives;

    public class AutoCompleteBox : ComboBox
    {
        public AutoCompleteBox()
        {
            IsEditable = true;
            AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(OnTextChanged));
        }

        public event PopulatingEventHandler Populating;

        public void PopulateComplete()
        {
            IsDropDownOpen = IsKeyboardFocusWithin && Items.Count > 0;
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (Populating != null && IsKeyboardFocusWithin)
            {
                Populating(this, new PopulatingEventArgs());
            }
        }
    }
}
