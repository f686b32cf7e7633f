// Stand-in for the ORM runtime's metadata: reads the mapping from the .rlinq model embedded in
// the program (classes, tables, and each field's column).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Telerik.OpenAccess.Metadata
{
  internal record Column(string Name, string SqlType, bool Key, bool Generated);

  /// <summary>A mapped class: its table, and its columns by the name of the field they hold.</summary>
  internal record MappedClass(Type Type, string Table, Dictionary<string, Column> Columns);

  public class MetadataSource
  {
    internal List<MappedClass> Classes = new List<MappedClass>();
  }

  public class XmlMetadataSource : MetadataSource
  {
    /// <summary>Reads the model embedded under <paramref name="resourceName"/> in the calling assembly.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static XmlMetadataSource FromAssemblyResource(string resourceName)
    {
      Assembly assembly = Assembly.GetCallingAssembly();
      using var stream = assembly.GetManifestResourceStream(resourceName)
        ?? throw new ArgumentException($"No model is embedded as resource '{resourceName}' in {assembly.GetName().Name}.");
      XNamespace orm = "http://tempuri.org/ORM";
      var source = new XmlMetadataSource();
      foreach (XElement ns in XDocument.Load(stream).Descendants(orm + "namespace"))
        foreach (XElement cls in ns.Elements(orm + "class"))
          source.Classes.Add(new MappedClass(
            assembly.GetType(ns.Attribute("name").Value + "." + cls.Attribute("name").Value, true),
            cls.Element(orm + "table").Attribute("name").Value,
            cls.Elements(orm + "field").ToDictionary(f => f.Attribute("name").Value, f =>
            {
              XElement c = f.Element(orm + "column");
              return new Column(c.Attribute("name").Value, c.Attribute("sql-type").Value,
                (bool?)c.Attribute("primary-key") == true, (bool?)c.Attribute("backend-calculated") == true);
            })));
      return source;
    }
  }
}
