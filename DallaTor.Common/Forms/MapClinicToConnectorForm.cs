using DallaTor.Common.SyncHelper.WebResults;
using DallaTor.Data.Objects;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DallaTor.Common.Forms
{
    /// <summary>
    /// One row per clinic, each with a choice among the account's locations
    /// </summary>
    public class MapClinicToConnectorForm : Form
    {
        private readonly Dictionary<PracticeRecord, ComboBox> rows = new Dictionary<PracticeRecord, ComboBox>();
        private readonly Button ok = new Button { Name = "okButton", Text = "OK", DialogResult = DialogResult.OK };
        private readonly Button cancel = new Button { Name = "cancelButton", Text = "Cancel", DialogResult = DialogResult.Cancel };

        public List<SiteLocationResponse> Locations { get; set; }

        public MapClinicToConnectorForm()
        {
            Text = "Map Clinics to Integrations";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.AddRange(new Control[] { ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public void SetClinics(List<PracticeRecord> clinics)
        {
            int top = 12;
            foreach (var clinic in clinics)
            {
                var choice = new ComboBox { Name = $"clinic{clinic.PracticeID}", Left = 200, Top = top, Width = 200, DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "LocationName" };
                choice.Items.AddRange(Locations.ToArray());
                choice.SelectedIndex = rows.Count < Locations.Count ? rows.Count : 0;
                Controls.Add(new Label { Text = clinic.Name, Left = 12, Top = top + 3, Width = 185 });
                Controls.Add(choice);
                rows.Add(clinic, choice);
                top += 30;
            }
            ok.SetBounds(244, top + 6, 75, 23);
            cancel.SetBounds(325, top + 6, 75, 23);
            ClientSize = new System.Drawing.Size(412, top + 40);
        }

        public Dictionary<PracticeRecord, SiteLocationResponse> GetMappingResults()
        {
            var results = new Dictionary<PracticeRecord, SiteLocationResponse>();
            foreach (var row in rows)
                results.Add(row.Key, (SiteLocationResponse)row.Value.SelectedItem);
            return results;
        }
    }
}
