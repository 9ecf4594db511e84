// Stand-in for Rg.Plugins.Popup's navigation extensions: the app only imports the namespace
// (SplashPage, SalesPage) and calls none of them.
namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtensions
    {
    }
}
