/*
 * Writes timestamped log entries into a WinForms ListView with the newest first, moving calls from
 * other threads onto the control's UI thread. Once the cap is exceeded, the oldest rows are
 * dropped from the bottom. AddError also sets the application state to error and appends any inner
 * exception message before passing the entry to Add.
 */
using System;
using System.Windows.Forms;

namespace FreshPrinter
{
    public class Logging
    {
        /// <summary>
        /// At most this many rows are kept. With 100 rows present, inserting a 101st removes the
        /// bottom one.
        /// </summary>
        const int MAXITEMCOUNT = 100;

        public Logging(ListView lv)
        {
            _lv = lv;
        }

        ListView _lv { get; set; }

        public enum StateEnum
        {
            Info, Warning, Error
        }

        public void Add(StateEnum state, string title, string description)
        {

            if (_lv.InvokeRequired)
            {
                // Re-enters Add on the control's thread. The return below stops the body from also
                // running on the calling thread.
                MethodInvoker Delegate = delegate { Add(state, title, description); };

                _lv.Invoke(Delegate);
                return;
            }

            var item = new ListViewItem();
            item.Text = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
            item.SubItems.Add(title);
            item.SubItems.Add(description);

            // The enum position picks the state icon: Info 0, Warning 1, Error 2. The list's state
            // image list must keep icons in that order.
            item.StateImageIndex = Convert.ToInt32(state);

            _lv.BeginUpdate();
            _lv.SuspendLayout();

            _lv.Items.Insert(0, item);
            // New items go in at index 0, so trimming from the end removes the oldest entries.
            while (_lv.Items.Count > MAXITEMCOUNT)
            {
                _lv.Items.RemoveAt(_lv.Items.Count - 1);
            }

            _lv.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);

            _lv.ResumeLayout();
            _lv.EndUpdate();
        }

        public void AddError(string title, Exception ex)
        {
            FreshServices.SetState(FreshServices.FreshPrinterStateEnum.Error);

            var msg = ex.Message;
            if (ex.InnerException != null)
            {
                msg += Environment.NewLine + Environment.NewLine + ex.InnerException.Message;
            }

            Add(StateEnum.Error, title, msg);
        }
    }
}
