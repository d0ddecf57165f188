/*
 * Runs the resolve-script pipeline from the include config through Program.Run on sample script
 * names and compares whether it aborted. It also checks that ValidateFiles.AddAllowedFile throws
 * ArgumentNullException for an allowedFile element with no attributes.
 */
using Xunit;

namespace Sitecore.Resources.Pipelines.ResolveScript
{
  public class ValidateFilesTests
  {
    /// <summary>
    /// The test data expects the non-bundle name c.js not to abort, even though its f value is
    /// /web.config, and expects a .txt file or any ".." segment to abort.
    /// </summary>
    [Theory]
    [InlineData("bundles/bundle.js?f=/sitecore/shell/client/a.js,%2Fsitecore/shell/client/b.css", false)]
    [InlineData("c.js?f=/web.config", false)]
    [InlineData("bundles/bundle.js?f=/sitecore/shell/client/a.txt", true)]
    [InlineData("bundles/bundle.js?f=/sitecore/shell/client/../a.js", true)]
    [InlineData("bundles/bundle.js?f=/../a.js", true)]
    public void ProcessAbortsUnlessEveryFileIsAllowed(string fileName, bool aborted)
    {
      Assert.Equal(aborted, Program.Run(fileName).Aborted);
    }

    [Fact]
    public void AddAllowedFileTurnsDownNodeWithoutFolder()
    {
      var node = new System.Xml.XmlDocument().CreateElement("allowedFile");

      Assert.Throws<System.ArgumentNullException>(() => new ValidateFiles().AddAllowedFile(node));
    }
  }
}
