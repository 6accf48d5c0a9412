// Stand-in for DOTween's plug-in options (DG.Tweening.Plugins.Options): GuiIabShop.cs imports the
// namespace but names none of its types, so it holds one empty options type for the import to resolve.
namespace DG.Tweening.Plugins.Options
{
    public struct NoOptions { }
}
