namespace Torrozo.Triton160.Common
{
    /// <summary>
    /// The product's own event ids, defined in RtEventDefine.xml.
    /// </summary>
    public enum Triton160EventEnum
    {
        AlarmHappened = 1000,
    }
}
