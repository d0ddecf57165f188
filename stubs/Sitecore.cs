// A stand-in for Sitecore, the host that loads the patch, and its start.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;

namespace Sitecore.Diagnostics
{
  public static class Assert
  {
    public static void ArgumentNotNull(object argument, string argumentName)
    {
      if (argument == null)
      {
        throw new ArgumentNullException(argumentName);
      }
    }
  }
}

namespace Sitecore.IO
{
  public static class FileUtil
  {
    public static string MapPath(string path)
    {
      string mapped = Path.GetFullPath("./" + path.TrimStart('/'));
      if (!(mapped + "/").StartsWith(Path.GetFullPath(".") + "/"))
      {
        throw new HttpException("Cannot map " + path);
      }

      return mapped;
    }
  }
}

namespace Sitecore.Pipelines
{
  public class PipelineArgs
  {
    public bool Aborted { get; private set; }

    public void AbortPipeline()
    {
      this.Aborted = true;
    }
  }
}

namespace Sitecore.Resources.Pipelines.ResolveScript
{
  public class ResolveScriptArgs : Sitecore.Pipelines.PipelineArgs
  {
    public string FileName { get; set; }
  }

  public abstract class ResolveScriptProcessor
  {
    public abstract void Process(ResolveScriptArgs args);
  }

  public static class Program
  {
    public static void Main(string[] args)
    {
      Console.WriteLine(Run(args[0]).Aborted ? "refused" : "allowed");
    }

    public static ResolveScriptArgs Run(string fileName)
    {
      var args = new ResolveScriptArgs { FileName = fileName };
      var config = new XmlDocument();
      config.Load("App_Config/Include/zzz/Sitecore.Support.619349.config");
      // Sitecore's pipeline runner stops once a processor aborts, but this loop goes on to call
      // every configured processor whatever Aborted says.
      foreach (XmlElement node in config.SelectNodes("//speak.client.resolveScript/processor"))
      {
        object processor = Activator.CreateInstance(Type.GetType(node.GetAttribute("type")));
        foreach (XmlNode child in node.SelectNodes("*[starts-with(@hint, 'raw:')]/*"))
        {
          string hint = child.ParentNode.Attributes["hint"].Value;
          processor.GetType().GetMethod(hint.Substring(4)).Invoke(processor, new object[] { child });
        }

        ((ResolveScriptProcessor)processor).Process(args);
      }

      return args;
    }
  }
}

namespace Sitecore.Text
{
  public class UrlString : NameValueCollection
  {
    public UrlString(string url)
    {
      foreach (Match match in Regex.Matches(url, "[?&]([^=&]+)=([^&]*)"))
      {
        this[match.Groups[1].Value] = match.Groups[2].Value;
      }
    }
  }
}

namespace Sitecore.Xml
{
  public static class XmlUtil
  {
    public static string GetAttribute(string name, XmlNode node)
    {
      return node.Attributes?[name]?.Value;
    }
  }
}
