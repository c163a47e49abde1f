using System.Reflection;
using Torrozo.Core.Util;
using Torrozo.Core.Utilities;

namespace Torrozo.Core.UI.MVVM
{
    /// <summary>
    /// A view model that polls while its timer is enabled: every second, on a background thread,
    /// Poll runs and then PropertyChanged is raised for every public property not marked
    /// [IgnorePropertyChange], so bindings to objects changed in place refresh too. The views turn
    /// the timer on while they are visible. An exception in a tick is logged and the next tick
    /// runs.
    /// </summary>
    public class TimerViewModelBase : ViewModelBase
    {
        private const int PollIntervalMs = 1000;

        private readonly string _name;
        private PeriodicJob _job;
        private volatile bool _enabled;

        public TimerViewModelBase(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Same as EnableTimer(true).
        /// </summary>
        public void Start()
        {
            EnableTimer(true);
        }

        public void EnableTimer(bool enable)
        {
            _enabled = enable;
            // The job is made on the first enable and then ticks for the life of the view model;
            // a disabled timer skips its ticks.
            if (enable && _job == null)
            {
                _job = new PeriodicJob(PollIntervalMs, OnTimer, _name, true, true);
            }
        }

        protected virtual void Poll()
        {
        }

        private bool OnTimer()
        {
            if (_enabled)
            {
                Poll();

                foreach (PropertyInfo property in GetType().GetProperties())
                {
                    if (!property.IsDefined(typeof(IgnorePropertyChangeAttribute), true))
                        InvokePropertyChanged(property.Name);
                }
            }
            return true;
        }
    }
}
