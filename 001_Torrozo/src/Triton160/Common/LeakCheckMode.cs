namespace Torrozo.Triton160.Common
{
    /// <summary>
    /// Pump_Vent checks the chamber and the gas line up to the final valve.
    /// </summary>
    public enum LeakCheckMode
    {
        ChamberOnly,
        Pump_Vent,
        RecipeSetValue,
    }
}
