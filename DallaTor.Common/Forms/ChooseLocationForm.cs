using DallaTor.Common.SyncHelper.WebResults;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DallaTor.Common.Forms
{
    /// <summary>
    /// Lists the account's locations by name for the user to choose one
    /// </summary>
    public class ChooseLocationForm : Form
    {
        private readonly ListBox locationList = new ListBox { Name = "locationList", Left = 12, Top = 12, Width = 296, Height = 150, DisplayMember = "LocationName" };

        public List<SiteLocationResponse> Locations
        {
            set { locationList.DataSource = value; }
        }

        public SiteLocationResponse SelectedLocation => locationList.SelectedItem as SiteLocationResponse;

        public ChooseLocationForm()
        {
            Text = "Choose Location";
            ClientSize = new System.Drawing.Size(320, 210);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            var ok = new Button { Name = "okButton", Text = "OK", Left = 144, Top = 174, DialogResult = DialogResult.OK };
            var cancel = new Button { Name = "cancelButton", Text = "Cancel", Left = 225, Top = 174, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { locationList, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
