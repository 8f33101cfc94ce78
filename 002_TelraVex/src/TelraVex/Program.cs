/*
 * Console entry point that reads the settings, dispatches on the first argument and returns an
 * exit code. The validate and upload commands share one pipeline: a column-count check across all
 * rows, CsvHelper parsing with the configured header flag, conversion to one or two XML files
 * beside the CSV, and remote schema validation. Upload then sends the files and emails the
 * outcome. Failures in either command are written to a timestamped error file in the CSV's folder
 * and are not rethrown. The static separator drives both the column-count check and CsvHelper, so
 * the two stay in step.
 */
using CsvHelper;
using FluentValidation.Results;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ZalteLio.Models.Results;
using ZalteLio.Services;
using TelraVex.Helpers;
using System.Configuration;
using TelraVex.Models;
using CsvHelper.Configuration;

namespace TelraVex
{
    public class Program
    {
        /// <summary>
        /// Shared by CountSeparator and both CsvHelper configurations. Changing it changes what the
        /// column check counts and how fields are split.
        /// </summary>
        private static char _separator = ',';
        private static string _version = "v1.0.2";
        /// <summary>
        /// Static initializers run in textual order, so _version must stay declared above this line
        /// or the header would be built with a null version.
        /// </summary>
        private static string _clientAppHeader = $"TelraVex {_version}";

        /// <summary>
        /// Returns 1 for about and for successful tests, and -1 for a missing file argument, a
        /// missing file or no network. A failed connection test returns the service's ErrorCode.
        /// Every other path returns 0, including validate, upload, failed setting validation and
        /// any caught exception.
        /// </summary>
        private static int Main(string[] args)
        {
            try
            {
                /* Read configuration settings */
                var evnemexAppSettings = new EvnemexAppSettings(ConfigurationManager.AppSettings);

                // Settings are loaded before this switch, so even about fails on a bad config.
                // With no arguments, args[0] throws and the generic catch prints the
                // unknown-command message.
                switch (args[0])
                {
                    case "about":
                        {
                            Console.WriteLine($"TelraVex {_version}");

                            return 1;
                        }
                    case "test-connection":
                        {
                            var validationResult = evnemexAppSettings.ValidateConnection();

                            if (!validationResult.IsValid)
                            {
                                foreach (var error in validationResult.Errors)
                                    Console.WriteLine(error);
                            }
                            else
                            {
                                // Checked before the service is built, so an offline machine gets
                                // a network hint instead of a service error.
                                if (!InternetHelper.CheckForInternetConnection())
                                {
                                    var message = $"Unable to connect to https://{evnemexAppSettings.Subdomain}.evnemex.com, please check this machine has access to the internet (proxy, dns, firewall, etc.)";

                                    Console.WriteLine(message);

                                    return -1;
                                }

                                var result = new EvnemexService(evnemexAppSettings.Subdomain, evnemexAppSettings.ApiKey) { ClientAppHeader = _clientAppHeader }
                                    .Test();

                                if (result.Success)
                                {
                                    Console.WriteLine("Success");

                                    return 1;
                                }

                                Console.WriteLine(result.Error);

                                return result.ErrorCode;
                            }

                            // Reached only when setting validation failed, so the command exits
                            // with 0.
                            break;
                        }
                    case "test-email":
                        {
                            // ValidateSmtp also rejects smtp_enabled being false, so a disabled
                            // config prints that single error and falls out with 0.
                            var validationResult = evnemexAppSettings.ValidateSmtp();

                            if (!validationResult.IsValid)
                            {
                                foreach (var error in validationResult.Errors)
                                    Console.WriteLine(error);

                                break;
                            }

                            var mailHelper = new MailHelper(evnemexAppSettings);
                            // A MailHelperException raised while sending is caught at the bottom
                            // of Main, which prints only its message.
                            mailHelper.SendTest();

                            Console.WriteLine("Success");

                            return 1;
                        }
                    case "validate":
                        {
                            if (args.Length < 2)
                            {
                                Console.WriteLine(ErrorMessageConst.CommandFileRequired);

                                return -1;
                            }

                            var fileName = args[1];

                            //check if file exists
                            if (!File.Exists(fileName))
                            {
                                Console.WriteLine($"This file {fileName} was not found, please check the filename and try again.");
                                return -1;
                            }

                            // check if we also have internet connection for the validate, because it will also download the xsd scheme from the Evnemex server.
                            if (!InternetHelper.CheckForInternetConnection())
                            {
                                Console.WriteLine("Unable to download schema, please run the \"test-connection\" command.");
                                return -1;
                            }

                            // ValidateCommand handles its own errors, so the exit code stays 0
                            // whether or not the file passed.
                            ValidateCommand(evnemexAppSettings, fileName);
                            break;
                        }
                    case "upload":
                        {
                            if (args.Length < 2)
                            {
                                Console.WriteLine(ErrorMessageConst.CommandFileRequired);

                                return -1;
                            }

                            var fileName = args[1];

                            //check if file exists
                            if (!File.Exists(fileName))
                            {
                                Console.WriteLine($"This file {fileName} was not found, please check the filename and try again.");
                                return -1;
                            }

                            // check if we also have internet connection for the upload, because it will also download the xsd scheme from the Evnemex server.
                            if (!InternetHelper.CheckForInternetConnection())
                            {
                                Console.WriteLine("Unable to download schema, please run the \"test-connection\" command.");
                                return -1;
                            }

                            // UploadCommand reports success or failure itself through the console,
                            // an error file and email, and Main still returns 0.
                            UploadCommand(evnemexAppSettings, fileName);
                            break;
                        }
                    default:
                        {
                            Console.WriteLine(ErrorMessageConst.UnknownCommand);
                            break;
                        }
                }
            }
            catch (MailHelperException ex)
            {
                //only output to console
                Console.WriteLine(ex.Message);
            }
            catch (Exception)
            {
                // Also reached for settings errors rethrown by the EvnemexAppSettings constructor,
                // which has already printed its own message.
                Console.WriteLine(ErrorMessageConst.UnknownCommand);
            }
            return 0;
        }

        /// <summary>
        /// Compares each line's separator count with the first line's, ignoring separators inside
        /// quotes. Any difference, an empty file (First throws) or a read error returns false.
        /// </summary>
        private static bool CsvCheck(string fileName)
        {
            //check that all rows in the file has the same number of columns
            try
            {
                var rows = File.ReadAllLines(fileName, Encoding.UTF8);
                var firstLineCount = CountSeparator(rows.First());

                foreach (var row in rows)
                {
                    if (CountSeparator(row) != firstLineCount)
                        return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Counts separators outside double-quoted spans. On a quote it jumps to the closing quote,
        /// so a,"b,c",d gives 2: the commas at index 1 and 7 count and the one inside the quotes is
        /// skipped. An unclosed quote runs to the end of the line, and nothing after it is counted.
        /// </summary>
        private static int CountSeparator(string value)
        {
            var count = 0;
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '"')
                {
                    i++;
                    while (i < value.Length && value[i] != '"')
                    {
                        i++;
                    }
                }

                // The bound check is needed because the quote scan leaves i at Length when no
                // closing quote is found.
                if (i < value.Length && value[i] == _separator)
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Runs the validate pipeline and then uploads. A failed column check, parse error or
        /// failed schema result becomes an error file plus a failure email, so these failures do
        /// not propagate to Main.
        /// </summary>
        private static void UploadCommand(EvnemexAppSettings evnemexAppSettings, string fileName)
        {
            //fileupload
            var service = new EvnemexService(evnemexAppSettings.Subdomain, evnemexAppSettings.ApiKey);
            service.ClientAppHeader = _clientAppHeader;

            //get the path of the csv file, xml files will be places here too
            var folderPath = Path.GetDirectoryName(fileName);

            try
            {
                // Runs before CsvHelper opens the file, so a file whose rows differ in width is
                // reported with the column-count message rather than a parser error.
                if (!CsvCheck(fileName))
                    throw new Exception(ErrorMessageConst.ErrorCsvNumberColumns);

                using (var reader = new StreamReader(fileName))
                {
                    using (var csv = new CsvHelper.CsvReader(reader, System.Globalization.CultureInfo.InvariantCulture))
                    {
                        // HasHeaderRecord follows csv_header. HeaderValidated = null turns off
                        // CsvHelper's header-name check, so the header text need not match the
                        // class map.
                        csv.Configuration.HasHeaderRecord = evnemexAppSettings.CsvHeader;
                        csv.Configuration.Delimiter = _separator.ToString();
                        csv.Configuration.TrimOptions = TrimOptions.Trim;
                        csv.Configuration.HeaderValidated = null;

                        // handle the Manager Managed CSV
                        if (evnemexAppSettings.HierarchyType == HierarchyTypeEnum.Manager)
                        {
                            csv.Configuration.RegisterClassMap<ManagerManagedCsvClassMap>();

                            // ToList reads every record before conversion, so a
                            // MissingFieldException from a short row surfaces here and is handled
                            // by the first catch below.
                            var xml = CsvToXmlHelper.ConvertToXmlManagerEmployees(csv.GetRecords<ManagerManagedCsvModel>().ToList(), folderPath);

                            var schemaResult = service.ValidateEmployeeFileSchema(xml);

                            if (!schemaResult.Success)
                                throw new Exception(schemaResult.Error);

                            service.UploadEmployeeFile(xml);
                        }
                        else if (evnemexAppSettings.HierarchyType == HierarchyTypeEnum.Company)
                        {
                            csv.Configuration.RegisterClassMap<CompanyManagedCsvClassMap>();

                            var result = CsvToXmlHelper.ConvertToXmlCompany(csv.GetRecords<CompanyManagedCsvModel>().ToList(), folderPath);

                            // Both files are schema-checked before either is uploaded, so a bad
                            // positions file stops the run before the employee file is sent.
                            var schemaResult = service.ValidateEmployeeFileSchema(result.EmployeesFileName);

                            if (!schemaResult.Success)
                                throw new Exception(schemaResult.Error);

                            schemaResult = service.ValidatePositionFileSchema(result.PositionsFileName);

                            if (!schemaResult.Success)
                                throw new Exception(schemaResult.Error);

                            // Employees are uploaded before positions. If the second upload
                            // throws, the first has already been sent and the failure path still
                            // runs.
                            service.UploadEmployeeFile(result.EmployeesFileName);
                            service.UploadPositionFile(result.PositionsFileName);
                        }
                    }
                }

                // Reached only when no step above threw. The email is attempted before the event
                // log entry, and its own failures are swallowed inside SendUploadEmail.
                Console.WriteLine("Success");

                //send success email
                SendUploadEmail(evnemexAppSettings, fileName, true);

                EventViewerHelper.WriteInformation("The file/s were uploaded.");
            }
            catch (CsvHelper.MissingFieldException)
            {
                // A missing field gets a fixed hint in the error file instead of CsvHelper's own
                // message.
                Console.WriteLine(ErrorMessageConst.ErrorFileGenerated);
                ExceptionToErrorFile(ErrorMessageConst.CheckFieldsError, folderPath);

                //send failure email
                SendUploadEmail(evnemexAppSettings, fileName, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ErrorMessageConst.ErrorFileGenerated);
                // Only this general failure path writes to the event log; the missing-field path
                // above does not.
                EventViewerHelper.WriteError($"The file/s were not uploaded. \nThere are errors in your file, an error file has been generated.");

                ExceptionToErrorFile(ex.Message, folderPath);

                //send failure email
                SendUploadEmail(evnemexAppSettings, fileName, false);
            }
        }

        /// <summary>
        /// Performs the same parse, convert and schema-check steps as UploadCommand without
        /// uploading, emailing or writing to the event log. The XML files are still written beside
        /// the CSV.
        /// </summary>
        private static void ValidateCommand(EvnemexAppSettings evnemexAppSettings, string fileName)
        {
            var service = new EvnemexService(evnemexAppSettings.Subdomain, evnemexAppSettings.ApiKey);
            service.ClientAppHeader = _clientAppHeader;

            //get the path of the csv file, xml files will be places here too
            var folderPath = Path.GetDirectoryName(fileName);

            try
            {
                if (!CsvCheck(fileName))
                    throw new Exception(ErrorMessageConst.ErrorCsvNumberColumns);

                using (var reader = new StreamReader(fileName))
                {
                    using (var csv = new CsvHelper.CsvReader(reader, System.Globalization.CultureInfo.InvariantCulture))
                    {
                        csv.Configuration.HasHeaderRecord = evnemexAppSettings.CsvHeader;
                        csv.Configuration.TrimOptions = TrimOptions.Trim;
                        csv.Configuration.Delimiter = _separator.ToString();
                        csv.Configuration.HeaderValidated = null;

                        // handle the Manager Managed CSV
                        if (evnemexAppSettings.HierarchyType == HierarchyTypeEnum.Manager)
                        {
                            //map
                            csv.Configuration.RegisterClassMap<ManagerManagedCsvClassMap>();

                            var xml = CsvToXmlHelper.ConvertToXmlManagerEmployees(csv.GetRecords<ManagerManagedCsvModel>().ToList(), folderPath);

                            var schemaResult = service.ValidateEmployeeFileSchema(xml);

                            if (!schemaResult.Success)
                                throw new Exception(schemaResult.Error);
                        }
                        else if (evnemexAppSettings.HierarchyType == HierarchyTypeEnum.Company)
                        {
                            //map
                            csv.Configuration.RegisterClassMap<CompanyManagedCsvClassMap>();

                            var result = CsvToXmlHelper.ConvertToXmlCompany(csv.GetRecords<CompanyManagedCsvModel>().ToList(), folderPath);

                            var schemaResult = service.ValidateEmployeeFileSchema(result.EmployeesFileName);

                            if (!schemaResult.Success)
                                throw new Exception(schemaResult.Error);

                            schemaResult = service.ValidatePositionFileSchema(result.PositionsFileName);

                            if (!schemaResult.Success)
                                throw new Exception(schemaResult.Error);
                        }
                    }
                }

                Console.WriteLine("Success");
            }
            catch (CsvHelper.MissingFieldException)
            {
                Console.WriteLine(ErrorMessageConst.ErrorFileGenerated);

                ExceptionToErrorFile(ErrorMessageConst.CheckFieldsError, folderPath);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ErrorMessageConst.ErrorFileGenerated);
                ExceptionToErrorFile(ex.Message, folderPath);
            }
        }

        /// <summary>
        /// Returns false and prints the errors when the SMTP settings fail validation, which
        /// includes email being disabled. It also returns false silently if sending throws, so a
        /// mail problem never changes the upload outcome.
        /// </summary>
        private static bool SendUploadEmail(EvnemexAppSettings evnemexAppSettings, string filename, bool isSuccess)
        {
            var validationResult = evnemexAppSettings.ValidateSmtp();

            if (!validationResult.IsValid)
            {
                foreach (var error in validationResult.Errors)
                    Console.WriteLine(error);

                return false;
            }

            try
            {
                var mailHelper = new MailHelper(evnemexAppSettings);
                if (isSuccess)
                {
                    mailHelper.SendSuccess(filename);
                }
                else
                {
                    mailHelper.SendFailure(filename);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static void ExceptionToErrorFile(string message, string folderPath)
        {
            //write file
            var exceptionFile = Path.Combine(folderPath ?? string.Empty, $"error_{DateTime.Now.ToString("ddMMyyyyHHmmss")}.txt");

            File.WriteAllText(exceptionFile, message, System.Text.Encoding.UTF8);
        }
    }
}
