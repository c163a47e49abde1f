namespace Torrozo.Core.RT.IOCore
{
    /// <summary>
    /// The four kinds of IO of an IO definition.
    /// </summary>
    public enum IOType
    {
        DI,
        DO,
        AI,
        AO,
    }
}
