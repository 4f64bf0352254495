using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace ReqRespDNClient
{
  /// <summary>
  /// This class automatically opens an element on construction if the archive is set for storing or locates
  /// the element while parsing.
  /// Dispose calls EndElement when storing, to properly close the element, or restores the parse location when parsing.
  /// 
  /// This means the XMLStartElement class can be used in a context where it should be exception-safe
  /// regardless of being used for storing or parsing.
  /// </summary>
public class XMLStartElement : IDisposable
{
  eXMLArchiveMode m_mode;
  string m_elemName;

  XMLArchive m_pArch;

  // This remembers the element's position if we're parsing.
  KeyValuePair<int, UInt32> m_elemInfo;

  public XMLStartElement(XMLArchive arch, string elemName)
  {
    m_pArch = arch;
    m_elemName = elemName;

    // The mode is read once here, so Dispose always matches what the constructor did.
    m_mode = arch.GetMode();

    if (m_mode == eXMLArchiveMode.eSave)
    {
      // Writing mode.
      arch.StartElement(elemName);
    }
    else
    {
      // Reading mode.
      m_elemInfo = arch.SetParseLocationByElement(elemName);
    }
  }

  ~XMLStartElement()
  {
  }

  public void Dispose()
  {
    // Ensure this class is exception safe, regardless of what context it's used in.
    if (m_mode == eXMLArchiveMode.eSave)
    {
      m_pArch.EndElement(m_elemName);
    }
    else
    {
      m_pArch.SetParseLocation(m_elemInfo.Key);
    }
  }

  /// <summary>
  /// This only means something in parse mode. In save mode m_elemInfo is never set, so this returns
  /// 0.
  /// </summary>
  public UInt32 GetVersion()
  {
    return m_elemInfo.Value;
  }
}
}
