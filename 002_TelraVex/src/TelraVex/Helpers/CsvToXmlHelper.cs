/*
 * Turns parsed CSV records into XML files written into a given folder. Manager-managed records
 * yield only employees.xml. Company-managed records also yield positions.xml, which builds the
 * reporting hierarchy: the single record with a blank ReportsTo becomes the root, and every other
 * record becomes a position whose parent is its ReportsTo value. Both serialize through
 * Utf8StringWriter so the declared encoding matches the UTF-8 bytes written, and File.WriteAllText
 * overwrites any file of the same name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using TelraVex.Models;

namespace TelraVex.Helpers
{
    public class CsvToXmlHelper
    {
        public static string ConvertToXmlManagerEmployees(List<ManagerManagedCsvModel> records, string folderPath)
        {

            // Building the models runs the yes/no parsing in EmployeeXmlModel, so an unrecognised
            // flag throws here before any file is written.
            var employees = records.Select(x => new EmployeeXmlModel(x)).ToList();
            // Renames the list root to "employees"; each item takes its element name from the
            // "employee" XmlType.
            var serializer = new XmlSerializer(typeof(List<EmployeeXmlModel>), new XmlRootAttribute("employees"));
            using (Utf8StringWriter textWriter = new Utf8StringWriter())
            {
                serializer.Serialize(textWriter, employees);
                var xmlString = textWriter.ToString();
                var fileName = Path.Combine(folderPath, "employees.xml");
                File.WriteAllText(fileName, xmlString, Encoding.UTF8);
                return fileName;
            }

        }
        public static CompanyFileResult ConvertToXmlCompany(List<CompanyManagedCsvModel> records, string folderPath)
        {
            var result = new CompanyFileResult();
            var employees = records.Select(x => new EmployeeXmlModel(x)).ToList();
            var employeeSerializer = new XmlSerializer(typeof(List<EmployeeXmlModel>), new XmlRootAttribute("employees"));
            var positionSerializer = new XmlSerializer(typeof(PositionsXmlModel), new XmlRootAttribute("positions"));
            CompanyManagedCsvModel root = null;
            try
            {
                // Single throws both when no row has a blank ReportsTo and when several do, and
                // both cases get the same message.
                root = records.Single(x => string.IsNullOrWhiteSpace(x.ReportsTo));
            }
            catch (Exception)
            {
                throw new Exception("The column you have mapped to 'Reports To' should have one blank row for the person at the top of the hierarchy, please check your file and try again.");
            }
            var positions = new PositionsXmlModel();
            // The root reuses the employee ID as its position ID and has no parent, so its
            // parent_position_id element is omitted.
            positions.Root = new PositionXmlModel
            {
                PositionTitle = root.JobTitle,
                EmployeeId = root.EmployeeID?.ToLower(),
                PositionId = root.EmployeeID?.ToLower()
            };
            // Both IDs and ReportsTo are lowercased, so a ReportsTo of "E12" still links to the
            // position whose ID came from "e12" or "E12".
            positions.Positions = records.Where(x => !string.IsNullOrWhiteSpace(x.ReportsTo)).Select(x => new PositionXmlModel
            {
                PositionTitle = x.JobTitle,
                EmployeeId = x.EmployeeID?.ToLower(),
                PositionId = x.EmployeeID?.ToLower(),
                ParentPositionId = x.ReportsTo?.ToLower()
            }).ToArray();
            using (Utf8StringWriter textWriter = new Utf8StringWriter())
            {
                // The employees file is written first; if the positions write fails, employees.xml
                // has already been written.
                employeeSerializer.Serialize(textWriter, employees);
                var xmlString = textWriter.ToString();
                var fileName = Path.Combine(folderPath, "employees.xml");
                File.WriteAllText(fileName, xmlString, Encoding.UTF8);
                result.EmployeesFileName = fileName;
            }
            using (Utf8StringWriter textWriter = new Utf8StringWriter())
            {
                positionSerializer.Serialize(textWriter, positions);
                var xmlString = textWriter.ToString();
                var fileName = Path.Combine(folderPath, "positions.xml");
                File.WriteAllText(fileName, xmlString, Encoding.UTF8);
                result.PositionsFileName = fileName;
            }
            return result;
        }
    }

    /// <summary>
    /// Carries the full paths of the two files written by ConvertToXmlCompany.
    /// </summary>
    public class CompanyFileResult
    {
        public string EmployeesFileName { get; set; }
        public string PositionsFileName { get; set; }
    }
}
