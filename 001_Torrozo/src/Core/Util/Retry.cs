namespace Torrozo.Core.Util
{
    /// <summary>
    /// Holds the latest result of a repeated attempt. IsErrored and IsSucceeded are edge flags:
    /// each is true only right after the result that changed it was set (the first result counts
    /// as a change).
    /// </summary>
    public class Retry
    {
        private bool? _result;

        public bool IsErrored { get; private set; }

        public bool IsSucceeded { get; private set; }

        public bool Result
        {
            get { return _result == true; }
            set
            {
                IsErrored = !value && _result != false;
                IsSucceeded = value && _result != true;
                _result = value;
            }
        }
    }
}
