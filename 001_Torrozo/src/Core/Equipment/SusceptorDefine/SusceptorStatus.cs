namespace Torrozo.Core.Equipment.SusceptorDefine
{
    /// <summary>
    /// How a recipe run ended; stored by name in RecipeRunHistory."SusceptorStatus".
    /// </summary>
    public enum SusceptorStatus
    {
        Finished,
        Aborted,
    }
}
