namespace Torrozo.Triton160.Common
{
    /// <summary>
    /// Logic DIs: each public field name is a tag of the IO layer that Interlock.triton160.xml
    /// defines from DIs and uses in its limits.
    /// </summary>
    public class LogicDi
    {
        public const string ChamberDoorClosed = "ChamberDoorClosed";
    }
}
