/*
 * Shows a NetworkInfo collection in a details-view list: the constructor groups its rows by
 * Category into ListView groups, fills the Name and Value columns, and sets each row's Description
 * as its tooltip, which appears because the designer turns ShowItemToolTips on.
 */
using System.Linq;
using System.Windows.Forms;
using ZalveRex.Genius.AG.Utility.Classes;

namespace ZalveRex.Genius.AG.Utility
{
    /// <summary>
    /// Lists information rows grouped by Category, with Name and Value columns and each row's
    /// Description as its tooltip.
    /// </summary>
    public class frmInfo : Form
    {
        internal ListView listView;
        private ColumnHeader nameColumn;
        private ColumnHeader valueColumn;

        public frmInfo(string title, NetworkInfo items)
        {
            InitializeComponent();
            Text = title;

            // Groups keep the order in which their categories first appear.
            foreach (var category in items.GroupBy(it => it.Category))
            {
                // The category text is both the group's key and its header. Rows with a repeated
                // Category all go into the one group made for it, even when they are not next to
                // each other, since GroupBy gathers them all.
                var group = new ListViewGroup(category.Key, category.Key);
                listView.Groups.Add(group);
                foreach (var item in category)
                    listView.Items.Add(new ListViewItem(new[] { item.Name, item.Value }, group) { ToolTipText = item.Description });
            }
        }

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.listView = new System.Windows.Forms.ListView();
            this.nameColumn = new System.Windows.Forms.ColumnHeader();
            this.valueColumn = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // listView
            // 
            this.listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.nameColumn, this.valueColumn });
            this.listView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView.FullRowSelect = true;
            this.listView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listView.Name = "listView";
            this.listView.ShowItemToolTips = true;
            this.listView.TabIndex = 0;
            this.listView.View = System.Windows.Forms.View.Details;
            // 
            // nameColumn
            // 
            this.nameColumn.Text = "Name";
            this.nameColumn.Width = 140;
            // 
            // valueColumn
            // 
            this.valueColumn.Text = "Value";
            this.valueColumn.Width = 220;
            // 
            // frmInfo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 361);
            this.Controls.Add(this.listView);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmInfo";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }

        #endregion
    }
}
