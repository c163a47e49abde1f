namespace Torrozo.Core.Util
{
    /// <summary>
    /// Rising edge: Q is true only on the write of CLK that changes it from false to true.
    /// </summary>
    public class R_TRIG
    {
        private bool _last;

        public bool CLK
        {
            set
            {
                Q = value && !_last;
                _last = value;
            }
        }

        public bool Q { get; private set; }

        /// <summary>
        /// Clears the memory, so the next CLK = true fires again.
        /// </summary>
        public bool RST
        {
            set
            {
                if (value)
                {
                    _last = false;
                    Q = false;
                }
            }
        }
    }
}
