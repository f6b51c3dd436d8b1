// Stand-in for the unserved DevExpress WPF editors, grid look-up and layout group box: only the
// members the utility uses, each built on the plain WPF control named in its base class.
using System.Collections;
using System.Windows.Controls;

namespace DevExpress.Xpf.Editors
{
    public class CheckEdit : CheckBox
    {
    }

    public class TextEdit : TextBox
    {
    }

    /// <summary>
    /// Text reads and writes the password of the PasswordBox it shows.
    /// </summary>
    public class PasswordBoxEdit : ContentControl
    {
        private readonly PasswordBox _box = new PasswordBox();

        public PasswordBoxEdit()
        {
            Content = _box;
        }

        public string Text { get => _box.Password; set => _box.Password = value ?? ""; }
    }

    public class ComboBoxEdit : ComboBox
    {
        public string DisplayMember { get => DisplayMemberPath; set => DisplayMemberPath = value; }

        public bool IsTextEditable { get => IsEditable; set => IsEditable = value; }
    }

    public static class ItemCollectionExtensions
    {
        /// <summary>
        /// Adds the items in order, as ComboBoxEdit.Items.AddRange does.
        /// </summary>
        public static void AddRange(this ItemCollection collection, IEnumerable items)
        {
            foreach (object item in items)
                collection.Add(item);
        }
    }
}

namespace DevExpress.Xpf.Grid
{
    public class LookUpEdit : ComboBox
    {
    }
}

namespace DevExpress.Xpf.LayoutControl
{
    public class GroupBox : System.Windows.Controls.GroupBox
    {
    }
}
