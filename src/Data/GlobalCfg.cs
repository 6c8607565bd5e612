/*
 * Loads globalcfg.xml from the application's base directory once, in the static constructor on
 * first use of GlobalCfg. The XML becomes a SecurityElement tree, and the server address, port,
 * agent flag and agent id are looked up in it by tag name.
 */
using System;
using System.IO;
using System.Security;
using System.Xml;

/// <summary>The settings of globalcfg.xml, beside the program's binaries.</summary>
public static class GlobalCfg
{
    public static SecurityElement globalcfg;
    public static bool IsAgent;
    public static string ServerIP;
    public static int ServerPORT;
    public static int AgentID;

    static GlobalCfg()
    {
        XmlDocument doc = new XmlDocument();
        // A missing file, a missing tag or an unparsable number or bool throws here, and every
        // later use of GlobalCfg then fails with a TypeInitializationException.
        doc.Load(Path.Combine(AppContext.BaseDirectory, "globalcfg.xml"));
        globalcfg = ToSecurityElement(doc.DocumentElement);
        IsAgent = bool.Parse(globalcfg.SearchForTextOfTag("IsAgent"));
        ServerIP = globalcfg.SearchForTextOfTag("ServerIP");
        ServerPORT = int.Parse(globalcfg.SearchForTextOfTag("ServerPORT"));
        AgentID = int.Parse(globalcfg.SearchForTextOfTag("AgentID"));
    }

    // SecurityElement.FromString returns null on .NET, so the element is built from System.Xml.
    static SecurityElement ToSecurityElement(XmlElement xml)
    {
        SecurityElement e = new SecurityElement(xml.Name);
        foreach (XmlAttribute a in xml.Attributes)
        {
            e.AddAttribute(a.Name, SecurityElement.Escape(a.Value));
        }
        foreach (XmlNode node in xml.ChildNodes)
        {
            if (node is XmlElement)
            {
                e.AddChild(ToSecurityElement((XmlElement)node));
            }
            else if (node is XmlText)
            {
                // Each text node overwrites Text, so only the last one is kept, trimmed and
                // escaped.
                e.Text = SecurityElement.Escape(node.Value.Trim());
            }
        }
        return e;
    }
}
