/*
 * Talks to a remote HR data-sync REST API. It checks credentials, validates employee and position
 * XML files against schemas downloaded from the API, and uploads those files. Each call builds a
 * fresh EvnemexRestClient from SubDomain, ApiKey and ClientAppHeader, so changing those properties
 * takes effect on the next call. Uploads run schema validation first and stop with its result if
 * it fails; otherwise the file bytes are posted as multipart form data. Network, HTTP and
 * file-read failures come back as an EvnemexResult. In that result, Error holds a resource text,
 * the response body or the validation summary.
 */
using System;
using System.IO;
using System.Xml;
using RestSharp;
using System.Net;
using System.Xml.Schema;
using ZalteLio.Resources;
using ZalteLio.Helpers;
using ZalteLio.Models;
using ZalteLio.Models.Requests;
using ZalteLio.Models.Results;
using ZalteLio.Services.HttpClient;

namespace ZalteLio.Services
{
    public class EvnemexService
    {
        /// <summary>
        /// Required
        /// </summary>
        public string ApiKey { get; set; }


        /// <summary>
        /// Required
        /// </summary>
        public string SubDomain { get; set; }


        /// <summary>
        /// Optional
        /// </summary>
        public string ClientAppHeader { get; set; }

        /// <summary>
        /// instantiate EvnemexService
        /// </summary>
        /// <param Name="subDomain">SubDomain</param>
        /// <param Name="apiKey">ApiKey</param>
        public EvnemexService(string subDomain, string apiKey)
        {
            ApiKey = apiKey;
            SubDomain = subDomain;
        }

        /// <summary>
        /// test ApiKey and SubDomain
        /// </summary>
        /// <returns>EvnemexResult</returns>
        public EvnemexResult Test()
        {
            const string restRessource = "admin/api/v2/test";

            var restService = new EvnemexRestClient(SubDomain, ApiKey, ClientAppHeader);
            var request = new RestRequest(restRessource, Method.GET);
            // Execute<T> tries to deserialize the response body into EvnemexResult. Data stays
            // null when the body cannot be mapped, which the OK branch below reports as
            // ParsingError.
            var response = restService.Execute<EvnemexResult>(request);

            var result = response?.Data;

            if (response != null)
            {
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    if (result == null)
                    {
                        result = new EvnemexResult { Error = EvnemexResource.ParsingError, ErrorCode = 0 };
                    }
                    else
                    {
                        result.Success = true;
                    }
                }
                else
                {
                    if (result == null)
                    {
                        result = new EvnemexResult();
                    }
                    // On a non-OK status, the raw response body replaces any Error parsed from it,
                    // and Success is not set here.
                    result.Error = response.Content;
                }
                // This runs after both branches and overwrites the 0 set for ParsingError.
                // ErrorCode therefore holds the numeric HTTP status, because an enum's hash is its
                // underlying int value: 200 for OK, 401 for Unauthorized.
                result.ErrorCode = response.StatusCode.GetHashCode();
            }
            else
            {
                // There was no response object at all, so no status code is available.
                result = new EvnemexResult { Error = EvnemexResource.UnreachableServer, ErrorCode = 0 };
            }

            return result;
        }


        #region employee

        /// <summary>
        /// Validate xml employee file to sdk, then send file to evnemex.
        /// </summary>
        /// <param Name="employeeFeed"></param>
        /// <returns></returns>
        EvnemexResult Employee(FeedRequest employeeFeed)
        {
            // Validation downloads the employee XSD and reads the file once. The file is read
            // again below for the upload, so a file removed in between fails there with FileError.
            var validResult = ValidateEmployeeFileSchema(employeeFeed.FilePath);
            // A failed validation result is returned unchanged, so its Error holds either the
            // schema messages or the XSD download failure.
            if (!validResult.Success) { return validResult; }

            const string restRessource = "admin/api/v2/hrdatasync/employee";
            var restClient = new EvnemexRestClient(SubDomain, ApiKey, ClientAppHeader);
            var request = new RestRequest(restRessource, Method.POST);

            try
            {
                // The whole file is loaded into memory and sent as a multipart part named "file"
                // under its bare file name. Any exception while reading, such as a missing file or
                // denied access, becomes FileError.
                request.AddFile("file", File.ReadAllBytes(employeeFeed.FilePath), Path.GetFileName(employeeFeed.FilePath), "application/octet-stream");
            }
            catch (Exception)
            {
                return new EvnemexResult { Error = EvnemexResource.FileError, Success = false, Message = null, ErrorCode = 0 };
            }

            var response = restClient.Execute<EvnemexResult>(request);

            var result = response?.Data;

            if (response != null)
            {
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    if (result == null)
                    {
                        result = new EvnemexResult { Error = EvnemexResource.ParsingError, ErrorCode = 0 };
                    }
                    else
                    {
                        result.Success = true;
                    }
                }
                else
                {
                    if (result == null)
                    {
                        result = new EvnemexResult();
                    }
                    result.Error = response.Content;
                }
                // As in Test, ErrorCode ends up as the numeric HTTP status whenever a response
                // exists.
                result.ErrorCode = response.StatusCode.GetHashCode();
            }
            else
            {
                result = new EvnemexResult { Error = EvnemexResource.UnreachableServer, ErrorCode = 0 };
            }

            return result;
        }

        /// <summary>
        /// Validate xml employee file to sdk, then send file to evnemex.
        /// </summary>
        /// <param Name="filePath"></param>
        /// <param Name="action"></param>
        /// <returns></returns>
        EvnemexResult Employee(string filePath, ActionType action)
        {
            // Wraps the arguments in a FeedRequest so both overloads share one implementation.
            return Employee(new FeedRequest { FilePath = filePath, Action = action });
        }

        /// <summary>
        /// Validate xml employee file to evnemex schema.
        /// </summary>
        /// <param Name="filePath"></param>
        /// <returns></returns>
        public EvnemexResult ValidateEmployeeFileSchema(string filePath)
        {
            const string xsdRessource = "/admin/api/v2/hrdatasync/employees.xsd";
            // The schema is fetched from the API on every call and not cached, so each validation
            // costs one GET request.
            return ValidateFileSchema(filePath, xsdRessource);
        }

        /// <summary>
        /// Validate position xml file to evnemex xsd.
        /// </summary>
        /// <param Name="filePath"></param>
        /// <returns></returns>
        public EvnemexResult ValidatePositionFileSchema(string filePath)
        {
            const string xsdRessource = "/admin/api/v2/hrdatasync/positions.xsd";
            return ValidateFileSchema(filePath, xsdRessource);
        }

        /// <summary>
        /// Validate xml file to evnemex xsd.
        /// </summary>
        /// <param Name="filePath"></param>
        /// <param Name="xsdRessource"></param>
        /// <returns></returns>
        public EvnemexResult ValidateFileSchema(string filePath, string xsdRessource)
        {
            var restClient = new EvnemexRestClient(SubDomain, ApiKey, ClientAppHeader);
            var request = new RestRequest(xsdRessource, Method.GET);
            // The non-generic Execute is used because the XSD is needed as raw text, not as a
            // deserialized object.
            var response = restClient.Execute(request);

            var xsdRules = response?.Content;
            var result = new EvnemexResult();
            if (response != null)
            {
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // An OK reply with an empty body leaves Success unset. Control then falls
                    // through to the status assignment below, so ErrorCode becomes 200 and
                    // overrides the 0 set here.
                    if (string.IsNullOrEmpty(xsdRules))
                    {
                        result.Error = EvnemexResource.ParsingError;
                        result.ErrorCode = 0;
                    }
                    else
                    {
                        var reader = XmlReader.Create(new StringReader(xsdRules));
                        var validatingSchemas = new XmlSchemaSet();
                        // Parsing the XSD text is not inside a try, so a malformed schema body
                        // throws to the caller instead of coming back as a result. A null
                        // namespace makes the set use the schema's own targetNamespace.
                        validatingSchemas.Add(null, reader);

                        var xmlContent = string.Empty;
                        try
                        {
                            // The file is read only after the schema download, so a missing file
                            // still costs the GET request before FileError is returned.
                            xmlContent = File.ReadAllText(filePath);
                        }
                        catch (Exception)
                        {
                            return new EvnemexResult { Error = EvnemexResource.FileError, Success = false, Message = null, ErrorCode = 0 };
                        }
                        try
                        {
                            // Collected errors and warnings, and well-formedness errors thrown
                            // while reading, land in the catch below. There Error takes the
                            // exception message, such as XmlHelper's newline-separated
                            // Line/Position list.
                            XmlHelper.ValidateAgainstSchema(xmlContent, validatingSchemas);
                            result.Success = true;
                        }
                        catch (Exception ex)
                        {
                            result.Success = false;
                            result.Error = ex.Message;
                            result.Message = null;
                            result.ErrorCode = 0;
                        }

                        // Returning here skips the status-code assignment below. A validation
                        // outcome keeps ErrorCode untouched on success and sets it to 0 on
                        // failure.
                        return result;
                    }
                }
                else
                {
                    // On a non-OK status while fetching the XSD, the response body becomes the
                    // error text and Success is not set.
                    result.Error = response.Content;
                }
                result.ErrorCode = response.StatusCode.GetHashCode();
            }
            else
            {
                result = new EvnemexResult { Error = EvnemexResource.UnreachableServer, ErrorCode = 0 };
            }


            return result;
        }


        #endregion employee

        #region position

        /// <summary>
        /// Validate xml position file to sdk xsd, then send validated file to evnemex.
        /// </summary>
        /// <param Name="positionFeed"></param>
        /// <returns></returns>
        EvnemexResult Position(FeedRequest positionFeed)
        {
            // Same flow as Employee, but the file is checked against the positions schema before
            // it is posted to the position endpoint.
            var validResult = ValidatePositionFileSchema(positionFeed.FilePath);
            if (!validResult.Success) { return validResult; }

            const string restRessource = "admin/api/v2/hrdatasync/position";
            var restClient = new EvnemexRestClient(SubDomain, ApiKey, ClientAppHeader);
            var request = new RestRequest(restRessource, Method.POST);

            try
            {
                // Any exception while reading the file becomes FileError, and nothing is sent.
                request.AddFile("file", File.ReadAllBytes(positionFeed.FilePath), Path.GetFileName(positionFeed.FilePath), "application/octet-stream");
            }
            catch (Exception)
            {
                return new EvnemexResult { Error = EvnemexResource.FileError, Success = false, Message = null, ErrorCode = 0 };
            }

            var response = restClient.Execute<EvnemexResult>(request);

            var result = response?.Data;

            if (response != null)
            {
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    if (result == null)
                    {
                        result = new EvnemexResult { Error = EvnemexResource.ParsingError, ErrorCode = 0 };
                    }
                    else
                    {
                        result.Success = true;
                    }
                }
                else
                {
                    if (result == null)
                    {
                        result = new EvnemexResult();
                    }
                    result.Error = response.Content;
                }
                // ErrorCode holds the numeric HTTP status whenever a response exists, including
                // when it overwrites the 0 set for ParsingError.
                result.ErrorCode = response.StatusCode.GetHashCode();
            }
            else
            {
                result = new EvnemexResult { Error = EvnemexResource.UnreachableServer, ErrorCode = 0 };
            }

            return result;
        }

        /// <summary>
        /// Validate xml position file to sdk xsd, then send validated file to evnemex.
        /// </summary>
        /// <param Name="filePath"></param>
        /// <param Name="action"></param>
        /// <returns></returns>
        EvnemexResult Position(string filePath, ActionType action)
        {
            // Packs the arguments into a FeedRequest for the main Position overload.
            return Position(new FeedRequest { Action = action, FilePath = filePath });
        }


        #endregion position

        /// <summary>
        /// Send employee xml file to evnemex
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public EvnemexResult UploadEmployeeFile(string filePath)
        {
            // Public entry to the private Employee overloads, which validate the file and then
            // upload it. It always passes ActionType.Process.
            return Employee(filePath, ActionType.Process);
        }

        /// <summary>
        /// Send position xml file to evnemex
        /// </summary>
        /// <param Name="filePath"></param>
        /// <returns></returns>
        public EvnemexResult UploadPositionFile(string filePath)
        {
            // Public entry to the private Position overloads; like UploadEmployeeFile, it
            // validates before uploading and always passes ActionType.Process.
            return Position(filePath, ActionType.Process);
        }


    }
}
