// Stand-in for Rg.Plugins.Popup's MoveAnimationOptions: the side a popup comes in from / leaves to.
namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions { None, Top, Bottom, Left, Right, Center }
}
