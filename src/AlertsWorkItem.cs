/*
 * Work item that creates one alerts form when it starts running and shows that form modally
 * whenever the "Alerts" command fires.
 */
using System;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.Commands;


namespace Pelrinex
{
    public class AlertsWorkItem : WorkItem
    {
        private SecondScanAlertsForm alert_form;

        protected override void OnRunStarted()
        {
            base.OnRunStarted();

            alert_form = Items.AddNew<SecondScanAlertsForm>();
        }

        [CommandHandler("Alerts")]
        public void SetAlerts(object sender, EventArgs e)
        {
            // The form comes from OnRunStarted, so the work item must be running before this
            // command is handled.
            alert_form.ShowDialog();
        }
    }
}
