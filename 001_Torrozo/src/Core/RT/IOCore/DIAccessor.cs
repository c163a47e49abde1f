using Torrozo.Core.Util;

namespace Torrozo.Core.RT.IOCore
{
    /// <summary>
    /// Reads one digital input of the IO layer by name.
    /// </summary>
    public class DIAccessor
    {
        private readonly string _name;

        public DIAccessor(string name)
        {
            _name = name;
        }

        public bool Value
        {
            get { return Singleton<IOGroupManager>.Instance.GetDI(_name); }
        }
    }
}
