/*
 * Holds the venting, purge, alarm and RF match settings that the process configuration screen
 * binds to. All values are kept as strings. The parameterless InvokePropertyChanged lets a caller
 * fill the properties without notifications and then refresh every binding at once.
 */
using System.Windows.Input;
using Torrozo.Triton160.Common;
using Torrozo.Core.UI.MVVM;
using Torrozo.Core.Util;
using Torrozo.Triton160.UI.Wcf;
using Torrozo.Core.Common;
using Torrozo.Core.RT.Log;
using System.ComponentModel;

namespace Torrozo.Triton160.UI.ViewModel
{
    public class ProcessConfigData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void InvokePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Reflects over the public properties and then the public fields, and raises a change for
        /// each name. For any member declared as ICommand whose value is a
        /// DelegateCommand&lt;string&gt;, it also re-queries whether the command can execute.
        /// Commands of other generic types are not refreshed.
        /// </summary>
        public void InvokePropertyChanged()
        {
            System.Reflection.PropertyInfo[] properties = this.GetType().GetProperties();
            foreach (var item in properties)
            {
                this.InvokePropertyChanged(item.Name);
                if (item.PropertyType == typeof(ICommand))
                {
                    DelegateCommand<string> command = item.GetValue(this, null) as DelegateCommand<string>;
                    if (command != null)
                        command.RaiseCanExecuteChanged();
                }
            }

            // Fields get the same treatment as properties, so public fields added to the class are
            // refreshed too.
            System.Reflection.FieldInfo[] fields = this.GetType().GetFields();

            foreach (var item in fields)
            {
                this.InvokePropertyChanged(item.Name);
                if (item.FieldType == typeof(ICommand))
                {
                    DelegateCommand<string> command = item.GetValue(this) as DelegateCommand<string>;
                    if (command != null)
                        command.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Setters raise no notification, so after assigning values a caller has to invoke one of
        /// the InvokePropertyChanged overloads.
        /// </summary>
        public string VentTimeLimit { get; set; }

        public string VentTime { get; set; }

        public string PurgePumpTimeLimit { get; set; }

        public string PurgePumpStableTime { get; set; }

        public string PurgePumpPressure { get; set; }

        public string PurgeVentTimeLimit { get; set; }

        public string PurgeVentStableTime { get; set; }

        public string PurgeVentPressure { get; set; }

        public string PurgeCycleCount { get; set; }

        public string GasFlowPressureAlarmTime { get; set; }
        public string GasFlowPressureAlarmRange { get; set; }

        public string RfPowerAlarmRange { get; set; }
        public string RfPowerAlarmTime { get; set; }

        public string RfReflectPowerAlarmRange { get; set; }
        public string RfReflectPowerAlarmTime { get; set; }


        public string RfMatchModeDuringProcess { get; set; }
    }
}
