/*
 * Checks an XML string against every .xsd schema in a folder by reading it to the end through a
 * validating reader; it gives null when the XML is valid and otherwise the message of the first
 * error.
 */
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace ZallanexElectric.DtmGuiLibrary
{
    public static class XmlValidator
    {
        /// <summary>
        /// Validates xml against the .xsd files in the folder schemaPath.
        /// Returns null when it is valid, else the error text.
        /// </summary>
        public static string IsValidXml(string xml, string schemaPath)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ValidationType = ValidationType.Schema;
            foreach (string schemaFile in Directory.GetFiles(schemaPath, "*.xsd"))
            {
                settings.Schemas.Add(null, schemaFile);
            }
            try
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(xml), settings))
                {
                    // Validation happens as the reader moves. With no event handler set, the first
                    // schema error throws an XmlSchemaValidationException, which is caught below
                    // as an XmlSchemaException.
                    while (reader.Read())
                    {
                    }
                }
            }
            catch (XmlException exception)
            {
                return exception.Message;
            }
            catch (XmlSchemaException exception)
            {
                return exception.Message;
            }
            return null;
        }
    }
}
