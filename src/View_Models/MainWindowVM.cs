/*
 * View model that reads a system ID from a repeater or writes one to it over the network, and
 * shows the value as editable text. Each command calls an async wrapper. The wrapper refuses to
 * start while IsBusy is set, runs the blocking work on a thread-pool thread and shows any failure
 * in a message box. The blocking methods connect to a fixed endpoint and wait for the user to
 * press the repeater's config button before doing the operation. If a connection was made, they
 * leave config mode and close it in a finally block. BusyText guides the user through each step,
 * and SystemID is cleared on any failure.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CCWirelessServerToolsBase.MVVM;

namespace CCWirelessRepeaterConfigurator.View_Models
{
    class MainWindowVM : ViewModelBase
    {
        bool _IsBusy = false;
        public bool IsBusy
        {
            get
            {
                return _IsBusy;
            }
            set
            {
                bool oldValue = _IsBusy;
                _IsBusy = value;
                // The notification fires only on a real change, so assigning the same value again
                // raises nothing.
                if (oldValue != value) NotifyPropertyChanged("IsBusy");
            }
        }

        string _BusyText = "WAIT!";
        public string BusyText
        {
            get
            {
                return _BusyText;
            }
            set
            {
                string oldValue = _BusyText;
                _BusyText = value;
                if (oldValue != value) NotifyPropertyChanged("BusyText");
            }
        }

        string _SystemID = "";
        public string SystemID
        {
            get
            {
                return _SystemID;
            }
            set
            {
                string oldValue = _SystemID;
                _SystemID = value;
                if (oldValue != value) NotifyPropertyChanged("SystemID");
            }
        }

        RelayCommand _ReadSIDCommand;
        public ICommand ReadSIDCommand
        {
            get
            {
                // The command is created on first access and reused after that.
                if (_ReadSIDCommand == null) _ReadSIDCommand = new RelayCommand(p => ReadSIDAsync(), null);
                return _ReadSIDCommand;
            }
        }

        async void ReadSIDAsync()
        {
            // This check sits outside the try, so this exception bypasses the message box below.
            if (IsBusy) throw new Exception("ReadSID: already busy!");
            try
            {
                IsBusy = true;
                // Task.Run keeps the UI thread free during the wait of up to 20 seconds. Awaiting
                // it rethrows any exception from ReadSID, so the catch can show it.
                await Task.Run(() => ReadSID());
            }
            catch (Exception ex)
            {
                MessageBox.Show("Read SID failed with the following error:" + System.Environment.NewLine + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// This is built once, on first use of the class, from the RepeaterAddress app setting with
        /// port 5000. A missing or unparsable setting makes that initialization throw.
        /// </summary>
        private readonly static System.Net.IPEndPoint REPEATER_ENDPOINT = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(System.Configuration.ConfigurationManager.AppSettings["RepeaterAddress"]), 5000);
        /// <summary>
        /// This is in seconds and is multiplied by 1000 for WaitForPromt, so 20 becomes 20000 ms.
        /// </summary>
        private readonly static int WAIT_FOR_PROMT_SEC = 20;

        void ReadSID()
        {
            // It starts as null so the finally block can tell whether the connection was ever
            // created.
            RadiocraftsConfigLib.RadiocraftsConfig rc = null;
            try
            {
                BusyText = "Please wait while connecting to the repeater...";
                rc = new RadiocraftsConfigLib.RadiocraftsConfig(REPEATER_ENDPOINT);

                BusyText = string.Format("Please press the config button on the repeater within the next {0} seconds!", WAIT_FOR_PROMT_SEC);
                if (!rc.WaitForPromt(WAIT_FOR_PROMT_SEC * 1000))
                {
                    throw new Exception("Did not receive promt from repeater!");
                }

                var sid = rc.GetSID();
                SystemID = sid.ToString();
            }
            catch
            {
                // Clearing the field keeps a stale value off the screen. The rethrow lets
                // ReadSIDAsync report the error.
                SystemID = "";
                throw;
            }
            finally
            {
                if (rc != null)
                {
                    // This runs after success and after failure, and always before Close.
                    rc.ExitConfigMode(100);
                    rc.Close();
                }
            }
        }

        RelayCommand _WriteSIDCommand;
        public ICommand WriteSIDCommand
        {
            get
            {
                if (_WriteSIDCommand == null) _WriteSIDCommand = new RelayCommand(p => WriteSIDAsync(), null);
                return _WriteSIDCommand;
            }
        }

        async void WriteSIDAsync()
        {
            // As in ReadSIDAsync, this throw happens before the try and skips the message box.
            if (IsBusy) throw new Exception("WriteSID: already busy!");
            try
            {
                IsBusy = true;
                await Task.Run(() => WriteSID());
            }
            catch (Exception ex)
            {
                MessageBox.Show("Write SID failed with the following error:" + System.Environment.NewLine + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            finally
            {
                IsBusy = false;
            }
        }

        void WriteSID()
        {
            BusyText = "Parsing input...";
            uint sid = 0;
            // Accepts only whole numbers from 0 to 4294967295. Empty text, a negative number, a decimal
            // point or a value that overflows fails here, before any connection is opened.
            if (!uint.TryParse(SystemID, out sid))
            {
                throw new Exception("Invalid SID entered!");
            }

            RadiocraftsConfigLib.RadiocraftsConfig rc = null;
            try
            {
                BusyText = "Please wait while connecting to the repeater...";
                rc = new RadiocraftsConfigLib.RadiocraftsConfig(REPEATER_ENDPOINT);

                BusyText = string.Format("Please press the config button on the repeater within the next {0} seconds!", WAIT_FOR_PROMT_SEC);
                if (!rc.WaitForPromt(WAIT_FOR_PROMT_SEC * 1000))
                {
                    throw new Exception("Did not receive promt from repeater!");
                }

                rc.SetSID(sid);
                // The value is read back to check that the repeater stored exactly what was sent.
                uint sid_back = rc.GetSID();
                if (sid != sid_back)
                {
                    throw new Exception("SID not written correctly!");
                }
                // The shown text is replaced by its canonical form, so an entry of "007" is
                // written as 7 and then shown as "7".
                SystemID = sid_back.ToString();
            }
            catch
            {
                // On any failure, including a failed read-back, the field is cleared and the error
                // goes to WriteSIDAsync.
                SystemID = "";
                throw;
            }
            finally
            {
                if (rc != null)
                {
                    rc.ExitConfigMode(100);
                    rc.Close();
                }
            }
        }
    }
}
