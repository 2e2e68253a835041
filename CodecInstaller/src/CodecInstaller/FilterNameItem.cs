/*
 * Pairs a filter CLSID with a display name so it can sit in a combo box, where the text form is
 * the GUID, a space, then the name. Parse turns that text form back into an item, so typed text
 * can yield a GUID. GetSelectedGuid uses the selected item object first and falls back to parsing
 * the box text, while SetSelectedGuid selects a matching item or appends one.
 */
using System;
using System.Windows.Forms;
using System.Security.Policy;

namespace CodecInstaller
{
    class FilterNameItem
    {
        private Guid clsid;
        private string name;
        
        /// <summary>
        /// Used only by Parse, which sets both fields itself and skips the name lookup.
        /// </summary>
        private FilterNameItem()
        {
            
        }

        public FilterNameItem(Guid clsid)
        {
            this.clsid = clsid;
            this.name = Form_Merit.GetFilterName(clsid);
        }

        public Guid Clsid { get { return this.clsid; } }
        public string Name { get { return this.name; } }

        public override string ToString()
        {
            return this.clsid.ToString() + " " + this.name;
        }

        public static FilterNameItem Parse(string filterName)
        {
            FilterNameItem item = new FilterNameItem();
            int pos = filterName.IndexOf(' ');
            if (pos > -1)
            {
                item.clsid = new Guid(filterName.Substring(0, pos));
                item.name = filterName.Substring(pos+1);
                // A name of only whitespace, as in text ending in the space, is stored as null.
                if (item.name.Trim().Length == 0)
                {
                    item.name = null;
                }
            }
            else
            {
                item.clsid = new Guid(filterName);
                item.name = null;
            }

            return item;
        }

        public static Guid GetSelectedGuid(ComboBox comboBox)
        {
            if ((comboBox.SelectedItem != null) && (comboBox.SelectedItem.GetType() == typeof(FilterNameItem)))
            {
                return ((FilterNameItem) comboBox.SelectedItem).Clsid;
            }
            // The Guid constructor throws when the text is not a GUID, so such text yields
            // Guid.Empty.
            try
            {
                return FilterNameItem.Parse(comboBox.Text).Clsid;
            }
            catch
            {
                return Guid.Empty;
            }
        }

        public static void SetSelectedGuid(ComboBox comboBox, Guid guid)
        {
            for (int i=0; i < comboBox.Items.Count; i++)
            {
                FilterNameItem item = (FilterNameItem) comboBox.Items[i];
                if (item.Clsid == guid)
                {
                    comboBox.SelectedIndex = i;
                    return;
                }
            }

            // With no match, a new item whose name is looked up is appended and selected at the
            // last index.
            comboBox.Items.Add(new FilterNameItem(guid));
            comboBox.SelectedIndex = comboBox.Items.Count-1;
        }
    }
}
