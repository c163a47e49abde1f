namespace Torrozo.Core.UI.View.Frame
{
    /// <summary>
    /// The top bar of the main window; the view manager puts the shown view's title there.
    /// </summary>
    public interface ITopView
    {
        void SetTitle(string title);
    }
}
