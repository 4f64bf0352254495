// Stands in for the monitoring service's state and request handlers: groups, computers, monitors,
// properties, credentials, stats and data-exchange entries, seeded from the data file and kept in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using ReqRespDNClient;

namespace MonitorService
{
    public class ServiceData
    {
        readonly XmlDocument m_doc = new XmlDocument();
        readonly Dictionary<uint, string> m_dex = new Dictionary<uint, string>();
        readonly Dictionary<uint, int> m_dexDelay = new Dictionary<uint, int>();
        readonly HashSet<string> m_sessions = new HashSet<string>();

        public ServiceData(string dataFile)
        {
            m_doc.Load(dataFile);
            string dir = Path.GetDirectoryName(Path.GetFullPath(dataFile));
            foreach (XmlElement e in m_doc.SelectNodes("/service/dex"))
            {
                uint id = Convert.ToUInt32(e.GetAttribute("id"));
                string file = e.GetAttribute("file");
                if (file.Length == 0)
                {
                    m_dex[id] = e.InnerXml;
                }
                else if (File.Exists(Path.Combine(dir, file)))
                {
                    m_dex[id] = File.ReadAllText(Path.Combine(dir, file));
                }
                else
                {
                    Server.Print("NOTE dex {0}: {1} not found, skipped", id, file);
                    continue;
                }
                int delay;
                if (int.TryParse(e.GetAttribute("delay"), out delay))
                {
                    m_dexDelay[id] = delay;
                }
            }
            foreach (XmlElement e in m_doc.SelectNodes("/service/session"))
            {
                m_sessions.Add(e.GetAttribute("id"));
            }
        }

        // The text of the payload's element <name>, the payload read as XML (a malformed one throws XmlException);
        // for DATA the text between <DATA> and the last </DATA> as the caller wrote it. Null if missing.
        public static string Field(string payload, string name, bool toLast = false)
        {
            if (!toLast)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml("<payload>" + payload + "</payload>");
                XmlElement field = doc.DocumentElement[name];
                return (field == null) ? null : field.InnerText;
            }
            string start = "<" + name + ">", end = "</" + name + ">";
            int a = payload.IndexOf(start);
            if (a < 0)
            {
                return null;
            }
            a += start.Length;
            int b = payload.LastIndexOf(end);
            return (b < a) ? null : payload.Substring(a, b - a);
        }

        static bool UInt(string payload, string name, out uint value)
        {
            return uint.TryParse(Field(payload, name), out value);
        }

        static XmlElement Find(XmlNode under, string path, string attr, string value)
        {
            foreach (XmlElement e in under.SelectNodes(path))
            {
                if (string.Equals(e.GetAttribute(attr), value, StringComparison.OrdinalIgnoreCase))
                {
                    return e;
                }
            }
            return null;
        }

        XmlElement ById(string kind, uint id)
        {
            return Find(m_doc, "//" + kind, "id", id.ToString());
        }

        static void SetNamed(XmlElement parent, string kind, string name, string value)
        {
            XmlElement e = Find(parent, kind, "name", name);
            if (e == null)
            {
                e = (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(kind));
                e.SetAttribute("name", name);
            }
            e.InnerText = value;
        }

        static Reply Ok(string data, string log = null)
        {
            return new Reply(Request.rrCode.S_SUCCESS, data, log);
        }

        static Reply Fail(Request.rrCode code)
        {
            return new Reply(code, "");
        }

        public Reply Handle(uint rid, string p, string session)
        {
            uint id;
            int delay;
            if (rid == 35 && UInt(p, "DEXID", out id) && m_dexDelay.TryGetValue(id, out delay))
            {
                // An entry still being prepared: the reply waits (and so turns long-running).
                Thread.Sleep(delay);
            }
            lock (m_doc)
            {
                try
                {
                    return HandleLocked(rid, p, session);
                }
                catch (XmlException)
                {
                    return Fail(Request.rrCode.E_MALFORMED_DATA);
                }
            }
        }

        Reply HandleLocked(uint rid, string p, string session)
        {
            Request.rrCode missing = Request.rrCode.E_BAD_OR_MISSING_PARAMS;
            Request.rrCode unknown = Request.rrCode.E_BAD_REQ_DATA;
            uint id, id2;
            string name, val, s;
            XmlElement obj, e;
            switch (rid)
            {
            case 6:
                return Ok("");
            case 32:
                return (session != null && m_sessions.Contains(session)) ? Ok("") : Fail(Request.rrCode.E_INVALID_SESSIONID);
            case 30:
                name = Field(p, "USER");
                val = Field(p, "PW");
                if (name == null || val == null)
                {
                    return Fail(missing);
                }
                e = Find(m_doc, "/service/user", "name", name);
                if (e == null || e.GetAttribute("password") != val)
                {
                    return Fail(Request.rrCode.E_BAD_SECURITY);
                }
                s = Guid.NewGuid().ToString("N");
                m_sessions.Add(s);
                return Ok("<SID>" + s + "</SID>");
            case 34:
                s = Field(p, "DATA", true);
                if (!UInt(p, "DEXID", out id) || s == null)
                {
                    return Fail(missing);
                }
                m_dex[id] = s;
                return Ok("", string.Format("STORED DEXID {0}: {1}", id, s));
            case 35:
                if (!UInt(p, "DEXID", out id))
                {
                    return Fail(missing);
                }
                return m_dex.TryGetValue(id, out s) ? Ok(s) : Fail(unknown);
            case 202:
                XMLArchive arch = new XMLArchive(eXMLArchiveMode.eLoad);
                arch.SetXML(p);
                name = null;
                val = null;
                arch.ReadFromArchive("OC", ref name, null);
                arch.ReadFromArchive("MT", ref val, null);
                if (name == null || val == null)
                {
                    return Fail(missing);
                }
                obj = Find(m_doc, "//computer", "name", name);
                e = (obj == null) ? null : Find(obj, "monitor", "title", val);
                return (e == null) ? Fail(unknown) : Ok("<STAT>" + e.GetAttribute("status") + "</STAT>");
            case 248:
                name = Field(p, "STATNAME");
                if (!UInt(p, "MONID", out id) || name == null)
                {
                    return Fail(missing);
                }
                obj = ById("monitor", id);
                if (obj == null)
                {
                    return Fail(unknown);
                }
                e = Find(obj, "stat", "name", name);
                if (e == null)
                {
                    s = (m_doc.SelectNodes("//stat").Count + 1).ToString();
                    e = (XmlElement)obj.AppendChild(m_doc.CreateElement("stat"));
                    e.SetAttribute("id", s);
                    e.SetAttribute("name", name);
                }
                return Ok(e.GetAttribute("id"));
            case 249:
                double value;
                val = Field(p, "VAL");
                if (!UInt(p, "STATID", out id) || val == null || !double.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    return Fail(missing);
                }
                e = ById("stat", id);
                if (e == null)
                {
                    return Fail(unknown);
                }
                e.AppendChild(m_doc.CreateElement("val")).InnerText = value.ToString(CultureInfo.InvariantCulture);
                return Ok("");
            case 250:
            case 251:
                name = Field(p, "NAME");
                val = Field(p, "VAL");
                if (!UInt(p, "MONID", out id) || name == null || (rid == 251 && val == null))
                {
                    return Fail(missing);
                }
                obj = ById("monitor", id);
                if (obj == null)
                {
                    return Fail(unknown);
                }
                if (rid == 251)
                {
                    SetNamed(obj, "value", name, val);
                    return Ok("");
                }
                e = Find(obj, "value", "name", name);
                return Ok((e == null) ? "" : e.InnerText);
            case 252:
                return (Field(p, "TO") == null || Field(p, "FROM") == null || Field(p, "SUBJECT") == null || Field(p, "BODY") == null) ? Fail(missing) : Ok("");
            case 278:
                name = Field(p, "NAME");
                if (!UInt(p, "OID", out id) || !UInt(p, "OT", out id2) || name == null || id2 > 1)
                {
                    return Fail(missing);
                }
                obj = ById((id2 == 1) ? "monitor" : "computer", id);
                if (obj == null)
                {
                    return Fail(unknown);
                }
                e = Find(obj, "custom", "name", name);
                return Ok((e == null) ? "" : e.InnerText);
            case 318:
                if (!UInt(p, "PID", out id) || !UInt(p, "CID", out id2))
                {
                    return Fail(missing);
                }
                obj = ById("computer", id2);
                e = (obj == null) ? null : Find(obj, "inv", "id", id.ToString());
                return (e == null) ? Fail(unknown) : Ok(e.InnerText);
            case 325:
                s = Field(p, "TYPE");
                name = Field(p, "NAME");
                val = Field(p, "VAL");
                if ((s != "C" && s != "M") || !UInt(p, "ID", out id) || name == null || val == null)
                {
                    return Fail(missing);
                }
                obj = ById((s == "M") ? "monitor" : "computer", id);
                if (obj == null)
                {
                    return Fail(unknown);
                }
                SetNamed(obj, "custom", name, val);
                return Ok("");
            case 350:
                return (Field(p, "MSG") == null) ? Fail(missing) : Ok("");
            case 412:
                s = Field(p, "DESC");
                if (!UInt(p, "MID", out id) || !UInt(p, "STAT", out id2) || s == null)
                {
                    return Fail(missing);
                }
                obj = ById("monitor", id);
                if (obj == null)
                {
                    return Fail(unknown);
                }
                obj.SetAttribute("status", id2.ToString());
                obj.SetAttribute("desc", s);
                return Ok("");
            case 534:
                name = Field(p, "KEY");
                s = Field(p, "CTYPE");
                if (name == null || s == null)
                {
                    return Fail(missing);
                }
                foreach (XmlElement c in m_doc.SelectNodes("/service/credential"))
                {
                    if (string.Equals(c.GetAttribute("key"), name, StringComparison.OrdinalIgnoreCase) && string.Equals(c.GetAttribute("type"), s, StringComparison.OrdinalIgnoreCase))
                    {
                        XMLArchive reply = new XMLArchive(eXMLArchiveMode.eSave);
                        reply.WriteToArchive("U", c.GetAttribute("user"));
                        reply.WriteToArchive("D", c.GetAttribute("domain"));
                        reply.WriteToArchive("P", c.GetAttribute("password"));
                        return Ok(reply.GetXML());
                    }
                }
                return Fail(unknown);
            default:
                return Fail(Request.rrCode.E_UNKNOWN_REQUESTID);
            }
        }

        // The external API: HTTP 200 with the XML asked for; 400 for a missing parameter, 404 for an unknown object.
        public int Api(string api, NameValueCollection q, out string text)
        {
            uint id;
            XmlDocument outDoc = new XmlDocument();
            lock (m_doc)
            {
                switch (api)
                {
                case "GET_SERVER_LIST":
                case "GET_MONITOR_INFO":
                    bool servers = (api == "GET_SERVER_LIST");
                    if (!uint.TryParse(q[servers ? "GID" : "CID"], out id))
                    {
                        text = "Missing " + (servers ? "GID" : "CID");
                        return 400;
                    }
                    XmlElement from = ById(servers ? "group" : "computer", id);
                    if (from == null)
                    {
                        text = "Unknown ID " + id;
                        return 404;
                    }
                    XmlElement list = outDoc.CreateElement(servers ? "servers" : "monitors");
                    foreach (XmlElement c in from.SelectNodes(servers ? ((q["ALL"] == "1") ? ".//computer" : "computer") : "monitor"))
                    {
                        XmlElement item = (XmlElement)list.AppendChild(outDoc.CreateElement(servers ? "server" : "monitor"));
                        foreach (XmlAttribute a in c.Attributes)
                        {
                            item.SetAttribute(a.Name, a.Value);
                        }
                        item.SetAttribute(servers ? "group" : "computer", ((XmlElement)c.ParentNode).GetAttribute("name"));
                    }
                    text = list.OuterXml;
                    return 200;
                case "ACK_ALERT":
                    if (!uint.TryParse(q["ERRID"], out id) || (q["ACKALERTS"] != "0" && q["ACKALERTS"] != "1") || q["ACKBY"] == null)
                    {
                        text = "Missing ERRID, ACKALERTS or ACKBY";
                        return 400;
                    }
                    XmlElement alert = ById("alert", id);
                    if (alert == null)
                    {
                        text = "Unknown ERRID " + id;
                        return 404;
                    }
                    alert.SetAttribute("acked", q["ACKALERTS"]);
                    alert.SetAttribute("ackby", q["ACKBY"]);
                    text = alert.OuterXml;
                    return 200;
                default:
                    text = "Unknown API " + api;
                    return 400;
                }
            }
        }
    }
}
