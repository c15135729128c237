/*
 * Opens a web page at the given URL through OpenPage.
 */
namespace Beam.Common.Core.Helpers
{
    public interface IWebBrowser
    {
        #region Methods

        void OpenPage(string pageUrl);

        #endregion
    }
}
