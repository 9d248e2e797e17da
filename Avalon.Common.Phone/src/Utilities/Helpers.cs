/*
 * Turns an error message and an exception chain into plain report text, and reads one attribute of
 * the App element in WMAppManifest.xml, loading the manifest again on each call.
 */
#region

using System;
using System.Text;
using System.Xml;
using System.Xml.Linq;

#endregion

namespace Avalon.Common.Utilities
{
    public static class Helpers
    {
        public static string CreateEmailBodyFromException(string errorMessage, Exception exception)
        {
            var emailBody = new StringBuilder("Here's what we know:");
            emailBody.AppendLine();

            if (!string.IsNullOrEmpty(errorMessage))
            {
                emailBody.AppendLine(errorMessage);
            }

            // Covers the exception and up to two inner levels, each as message then stack trace; a
            // blank line separates the outer exception from the first inner one but not from the
            // second.
            if (exception != null)
            {
                emailBody.AppendLine(exception.Message);
                emailBody.AppendLine(exception.StackTrace);

                if (exception.InnerException != null)
                {
                    emailBody.AppendLine();
                    emailBody.AppendLine(exception.InnerException.Message);
                    emailBody.AppendLine(exception.InnerException.StackTrace);

                    if (exception.InnerException.InnerException != null)
                    {
                        emailBody.AppendLine(exception.InnerException.InnerException.Message);
                        emailBody.AppendLine(exception.InnerException.InnerException.StackTrace);
                    }
                }
            }

            return emailBody.ToString();
        }

        public static string GetAppAttribute(string attributeName)
        {
            var xmlDoc = XDocument.Load("WMAppManifest.xml");
            using (XmlReader reader = xmlDoc.CreateReader())
            {
                // ReadToDescendant moves to the first element named App; if there is none, the
                // reader is left off any start element and this throws FormatException.
                reader.ReadToDescendant("App");
                if (!reader.IsStartElement())
                {
                    throw new System.FormatException("WMAppManifest.xml is missing.");
                }
                // Returns null when the App element lacks the attribute.
                return reader.GetAttribute(attributeName);
            }
        }
    }
}
