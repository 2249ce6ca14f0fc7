/*
 * Reads the firmware's AMT_AlarmClockService through the computer's WS-Management client when the
 * dialog opens, and shows the next alarm time. Set writes the picker's time converted to UTC, and
 * Clear writes an empty string. After each Put, the label, the picker and the Clear button are
 * refreshed from the same service object.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Intel.Manageability.Cim.Typed;
using ManageabilityStack;

namespace ManageabilityControls
{
    /// <summary>
    /// The firmware's alarm clock (firmware 6.0 and later): the time at which it next powers the
    /// computer up, set or cleared here.
    /// </summary>
    public class SetAlarmForm : Form
    {
        private AMT_AlarmClockService alarm;
        private Label currentLabel = new Label { Location = new Point(12, 12), AutoSize = true };
        private DateTimePicker timePicker = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm", Location = new Point(12, 40), Width = 160 };
        private Button setButton = new Button { Text = "Set", Location = new Point(180, 39) }, clearButton = new Button { Text = "Clear", Location = new Point(260, 39) };
        private Button closeButton = new Button { Text = "Close", DialogResult = DialogResult.Cancel, Location = new Point(260, 80) };

        public SetAlarmForm(AmtSystem computer)
        {
            Text = "Alarm Clock - " + computer.HostName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(347, 115);
            Controls.AddRange(new Control[] { currentLabel, timePicker, setButton, clearButton, closeButton });
            CancelButton = closeButton;
            alarm = new AMT_AlarmClockService(computer.WsMan.Client);
            // The local time that was picked is sent as UTC with a Z suffix. For example, 08:30
            // local at UTC+1 is sent as a string ending in "T07:30:00Z".
            setButton.Click += delegate { Write(timePicker.Value.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)); };
            clearButton.Click += delegate { Write(""); };
            alarm.Get();
            ShowAlarm();
        }

        private void Write(string time)
        {
            alarm.NextAMTAlarmTime = time;
            alarm.Put();
            ShowAlarm();
        }

        private void ShowAlarm()
        {
            string next = alarm.NextAMTAlarmTime;
            bool set = !string.IsNullOrEmpty(next);
            // RoundtripKind keeps a trailing Z as UTC, so ToLocalTime shifts it back to the user's
            // zone. When no alarm is set, the picker keeps whatever value it had.
            if (set) timePicker.Value = DateTime.Parse(next, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToLocalTime();
            currentLabel.Text = set ? "Next power up: " + timePicker.Value.ToString("f") : "No alarm is set.";
            // Clear can be pressed only while an alarm is set.
            clearButton.Enabled = set;
        }
    }
}
