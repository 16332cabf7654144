using System;
using System.Xml;

namespace SecureClientCore
{
  // The application request documents sent to the service or signed for the user
  internal static class ApplicationRequest
  {
    public static readonly string XML_NAMESPACE = "http://filetransfer.miderel.com/xmldata/";

    // <ApplicationRequest> with the customer ID, a timestamp and the given elements in order
    public static XmlDocument Create(string customerId, params (string Name, string Value)[] elements)
    {
      XmlDocument doc = new XmlDocument();
      doc.PreserveWhitespace = true;
      XmlElement root = doc.CreateElement("ApplicationRequest", XML_NAMESPACE);
      doc.AppendChild(root);
      root.AppendChild(doc.CreateElement("CustomerId", XML_NAMESPACE)).InnerText = customerId;
      root.AppendChild(doc.CreateElement("Timestamp", XML_NAMESPACE)).InnerText = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
      foreach (var element in elements)
      {
        root.AppendChild(doc.CreateElement(element.Name, XML_NAMESPACE)).InnerText = element.Value;
      }
      return doc;
    }
  }
}
