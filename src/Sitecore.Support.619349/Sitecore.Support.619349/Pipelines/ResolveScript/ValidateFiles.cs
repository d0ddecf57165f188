/*
 * Checks every file listed in the comma-separated "f" query parameter of a bundle request against
 * a static list of allowed folders and extensions. If any file falls outside that list, the
 * resolve-script pipeline is aborted. AddAllowedFile fills the list from configuration nodes, and
 * each entry maps its folder to a physical path once. Process acts only on names starting with
 * bundles/bundle.js.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml;
using Sitecore.Diagnostics;
using Sitecore.IO;
using Sitecore.Pipelines;
using Sitecore.Text;
using Sitecore.Xml;

namespace Sitecore.Resources.Pipelines.ResolveScript
{
  class ValidateFiles : ResolveScriptProcessor
  {
    // Note that the files list is static since it is the same no matter how many pipeline instances were created in the config.
    private static readonly List<AllowedFile> AllowedFiles = new List<AllowedFile>();

    public void AddAllowedFile(XmlNode configNode)
    {
      Assert.ArgumentNotNull(configNode, "configNode");

      string folder = XmlUtil.GetAttribute("folder", configNode);
      string extensions = XmlUtil.GetAttribute("extensions", configNode);

      AllowedFiles.Add(new AllowedFile(folder, extensions));
    }

    public override void Process(ResolveScriptArgs args)
    {
      Assert.ArgumentNotNull(args, "args");

      if (!args.FileName.StartsWith("bundles/bundle.js", StringComparison.InvariantCultureIgnoreCase))
      {
        return;
      }

      UrlString url = new UrlString(args.FileName);

      // When "f" is absent, the empty fallback splits into one blank item, which is skipped, so
      // nothing is aborted.
      string files = HttpUtility.UrlDecode(url["f"]) ?? string.Empty;

      foreach (string file in files.Split(new[] { ',' }))
      {
        string trimmedFile = file.Trim();

        if (string.IsNullOrEmpty(trimmedFile))
        {
          continue;
        }

        string physicalFileName;

        try
        {
          physicalFileName = FileUtil.MapPath(trimmedFile.ToLowerInvariant());
          // GetFullPath resolves ".." segments, so the later folder prefix test sees the real
          // location.
          physicalFileName = Path.GetFullPath(physicalFileName);
        }
        catch (HttpException)
        {
          args.AbortPipeline();
          continue;
        }

        var pathMatches = AllowedFiles
            .FindAll(af => physicalFileName.StartsWith(af.Folder, StringComparison.InvariantCultureIgnoreCase));
        // An entry without extensions admits any file under its folder. With no entries at all,
        // every listed file aborts the pipeline.
        var extensionMatches = pathMatches.Any(af => af.Extensions.Count == 0 || af.Extensions.Exists(physicalFileName.EndsWith));

        if (!extensionMatches)
        {
          args.AbortPipeline();
        }
      }
    }

    protected class AllowedFile
    {
      public AllowedFile(string folder, string extensions)
      {
        Assert.ArgumentNotNull(folder, "folder");

        this.Folder = FileUtil.MapPath(folder);
        this.Extensions = new List<string>();

        if (string.IsNullOrEmpty(extensions))
        {
          return;
        }

        foreach (string ext in extensions.Split(new[] { ',' }))
        {
          // For example, "js, css" becomes ".js" and ".css", which are matched as file-name
          // suffixes.
          this.Extensions.Add("." + ext.Trim());
        }
      }

      public string Folder { get; private set; }

      public List<string> Extensions { get; private set; }
    }
  }
}
