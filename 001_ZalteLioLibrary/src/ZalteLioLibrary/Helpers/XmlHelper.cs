/*
 * Validates an XML string against an XmlSchemaSet and turns any schema errors or warnings into one
 * exception. XmlHelper sets up a validating reader, and the reader sends its validation events to
 * a ValidationHandler. It reads the whole document to drive validation, then joins the messages
 * the handler collected into the exception text.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;

namespace ZalteLio.Helpers
{
    public class XmlHelper
    {

        public static void ValidateAgainstSchema(string XMLSourceDocument, XmlSchemaSet validatingSchemas)
        {

            if (validatingSchemas == null)
            {
                throw new ArgumentNullException("In ValidateAgainstSchema: No schema loaded.");
            }

            var errorSummary = string.Empty;

            var validationErrorHandler = new ValidationHandler();

            var xmlReaderSettings = new XmlReaderSettings
            {
                CloseInput = true,
                ValidationType = ValidationType.Schema
            };
            xmlReaderSettings.ValidationEventHandler += new ValidationEventHandler(validationErrorHandler.HandleValidationError);


            xmlReaderSettings.Schemas.Add(validatingSchemas);
            // Inline schemas and xsi:schemaLocation hints in the document are loaded in addition
            // to the given set, and warnings are reported so that they fail validation just like
            // errors.
            xmlReaderSettings.ValidationFlags = XmlSchemaValidationFlags.ProcessInlineSchema |
                                                XmlSchemaValidationFlags.ProcessSchemaLocation |
                                                XmlSchemaValidationFlags.ReportValidationWarnings |
                                                XmlSchemaValidationFlags.ProcessIdentityConstraints;


            // Validation happens only as nodes are read, so the empty loop walks to the end of the
            // document. A document that is not well-formed throws XmlException from Read instead
            // of reaching the handler.
            using (var reader = XmlReader.Create(new StringReader(XMLSourceDocument), xmlReaderSettings))
            {
                while (reader.Read()) { };
            }

            if (validationErrorHandler.MyValidationErrors.Count > 0)
            {
                foreach (string validationError in validationErrorHandler.MyValidationErrors)
                {
                    errorSummary += validationError;
                }

                // The message is the concatenation of the collected lines, each starting with a
                // newline.
                throw new Exception(errorSummary);
            }
        }

    }


    public class ValidationHandler
    {
        private IList<string> myValidationErrors = new List<string>();

        public IList<string> MyValidationErrors => myValidationErrors;

        public void HandleValidationError(object sender, ValidationEventArgs ve)
        {
            if (ve.Severity == XmlSeverityType.Error || ve.Severity == XmlSeverityType.Warning)
            {
                myValidationErrors.Add(string.Format(Environment.NewLine + @"Line: {0}, Position {1}: ""{2}""",
                 ve.Exception.LineNumber, ve.Exception.LinePosition, ve.Exception.Message));
            }
        }
    }
}
