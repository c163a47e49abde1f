namespace Torrozo.Core.Util
{
    /// <summary>
    /// Two-way edge trigger; its callers only hold one.
    /// </summary>
    public class RD_TRIG
    {
    }
}
