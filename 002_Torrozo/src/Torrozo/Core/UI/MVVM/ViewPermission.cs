namespace Torrozo.Core.UI.MVVM
{
    /// <summary>
    /// What the logged-in user may do on a view: operate it, or only watch it.
    /// </summary>
    public enum ViewPermission
    {
        Full,
        ReadOnly,
    }
}
