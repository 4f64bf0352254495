using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security;
using System.Text;
using System.Xml;

namespace ReqRespDNClient
{
  /// <summary>
  /// eSave writes to the archive; eLoad parses it.  The default value is eSave.
  /// </summary>
public enum eXMLArchiveMode
{
  eSave = 0,
  eLoad
}

  /// <summary>
  /// The archive format the service exchanges: plain XML text, one element per value
  /// (&lt;NAME&gt;value&lt;/NAME&gt;) and nested elements for StartElement/EndElement.
  /// GetXML gives the fragment without a declaration; SetXML takes such a fragment.
  /// </summary>
public class XMLArchive
{
  eXMLArchiveMode m_mode;
  StringBuilder m_xml = new StringBuilder();

  // While parsing: every element entered so far (a parse location is an index in this list),
  // the element values are read from, and the elements already entered.
  List<XmlElement> m_aLocations = new List<XmlElement>();
  XmlElement m_current;
  HashSet<XmlNode> m_entered = new HashSet<XmlNode>();

  public XMLArchive(eXMLArchiveMode mode)
  {
    m_mode = mode;
  }

  public eXMLArchiveMode GetMode()
  {
    return m_mode;
  }

  public string GetXML()
  {
    return m_xml.ToString();
  }

  public void SetXML(string xml)
  {
    m_xml = new StringBuilder(xml);
    XmlDocument doc = new XmlDocument();
    doc.LoadXml("<ARCHIVE>" + xml + "</ARCHIVE>");
    m_current = doc.DocumentElement;
    m_aLocations.Clear();
    m_aLocations.Add(m_current);
    m_entered.Clear();
  }

  public void WriteToArchive<T>(string name, T value)
  {
    WriteToArchive(name, Convert.ToString(value, CultureInfo.InvariantCulture), null);
  }

  public void WriteToArchive(string name, string value, string typeName)
  {
    m_xml.Append('<').Append(name);
    if (null != typeName)
    {
      m_xml.AppendFormat(" TYPE=\"{0}\"", SecurityElement.Escape(typeName));
    }
    m_xml.Append('>').Append(SecurityElement.Escape(value)).Append("</").Append(name).Append('>');
  }

  public void StartElement(string name)
  {
    m_xml.Append('<').Append(name).Append('>');
  }

  public void EndElement(string name)
  {
    m_xml.Append("</").Append(name).Append('>');
  }

  public void ReadFromArchive(string name, ref string value, string defaultValue)
  {
    XmlElement elem = FindChild(name, false);
    value = (null == elem) ? defaultValue : elem.InnerText;
  }

  public void ReadFromArchive(string name, ref uint value, uint defaultValue)
  {
    XmlElement elem = FindChild(name, false);
    if ((null == elem) || !UInt32.TryParse(elem.InnerText.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
    {
      value = defaultValue;
    }
  }

  /// <summary>
  /// Enters the next child of that name not entered before.  Returns the location to go back to
  /// and the element's version (its VERSION attribute, else 0).  With no such child, values
  /// read inside it are the defaults.
  /// </summary>
  public KeyValuePair<int, UInt32> SetParseLocationByElement(string name)
  {
    int location = m_aLocations.IndexOf(m_current);
    XmlElement elem = FindChild(name, true);
    UInt32 version = 0;
    if (null != elem)
    {
      m_entered.Add(elem);
      UInt32.TryParse(elem.GetAttribute("VERSION"), out version);
    }
    m_current = elem;
    m_aLocations.Add(m_current);
    return new KeyValuePair<int, UInt32>(location, version);
  }

  public void SetParseLocation(int location)
  {
    m_current = m_aLocations[location];
  }

  private XmlElement FindChild(string name, bool bSkipEntered)
  {
    if (null == m_current)
    {
      return null;
    }
    foreach (XmlNode node in m_current.ChildNodes)
    {
      if ((node is XmlElement) && (node.Name == name) && !(bSkipEntered && m_entered.Contains(node)))
      {
        return (XmlElement)node;
      }
    }
    return null;
  }
}
}
