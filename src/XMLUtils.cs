/*
 * Extension helpers that read typed XML attribute values and include a shortened dump of the node
 * in their error messages.
 */
using System;
using System.Xml;

public static class XMLUtils
{
    /// <summary>
    /// Outer XML with the inner XML removed, so a node with children shows only its tag and
    /// attributes; for example &lt;a x="1"&gt;&lt;b/&gt;&lt;/a&gt; becomes &lt;a
    /// x="1"&gt;&lt;/a&gt;.
    /// </summary>
    private static string Dump(this XmlNode node)
    {
        if (string.IsNullOrEmpty(node.InnerXml))
            return node.OuterXml;

        return node.OuterXml.Replace(node.InnerXml, "");
    }

    /// <summary>
    /// Throws if an argument is null or the attribute is missing. Any exception from parse is
    /// wrapped in InvalidOperationException, together with the raw value, the target type and the
    /// node dump.
    /// </summary>
    public static T GetAttrValue<T>(this XmlNode node, string attr, Func<string, T> parse)
    {
        if (node == null)
            throw new ArgumentNullException("node");

        if (attr == null)
            throw new ArgumentNullException("attr");

        if (parse == null)
            throw new ArgumentNullException("parse");

        XmlAttribute xamlAttribute = node.Attributes[attr];

        if (xamlAttribute == null)
        {
            throw new InvalidOperationException(string.Format(
                "XmlNode '{0}' does not have an attribute '{1}'", Dump(node), attr));
        }

        try
        {
            return parse(xamlAttribute.Value);
        }

        catch (Exception ex)
        {
            throw new InvalidOperationException(string.Format(
                "Exception while parsing '{0}' as {1} (xmlnode = '{2}', attribute = '{3}')",
                xamlAttribute.Value, typeof(T).Name, Dump(node), attr), ex);
        }
    }

    /// <summary>
    /// Returns init when the attribute is missing or fails to parse; null arguments still throw,
    /// because they are checked before the try.
    /// </summary>
    public static T GetAttrValue<T>(this XmlNode node, string attr, T init, Func<string, T> parse)
    {
        if (node == null)
            throw new ArgumentNullException("node");

        if (attr == null)
            throw new ArgumentNullException("attr");

        if (parse == null)
            throw new ArgumentNullException("parse");

        try
        {
            return node.GetAttrValue(attr, parse);
        }
        catch (Exception)
        {
            return init;
        }
    }

    /// <summary>
    /// Returns the raw attribute string and throws if the attribute is missing.
    /// </summary>
    public static string GetAttrValue(this XmlNode node, string attr)
    {
        return node.GetAttrValue(attr, x => x);
    }
}
