/*
 * XML shape of one employee, filled from either CSV model. Email and employee ID are lowercased.
 * Free-text flags are normalised: IsContractor becomes "contractor" or "employee" and IsManager
 * becomes "1" or "0", with any other value throwing. ShouldSerialize methods, found by
 * XmlSerializer through their naming pattern, drop the manager, employee ID, job title and email
 * elements when they are blank.
 */
using System;
using System.Xml.Serialization;
using TelraVex.Helpers;

namespace TelraVex.Models
{
    [XmlType("employee")]
    public class EmployeeXmlModel
    {
        [XmlElement(ElementName = "forename")]
        public string ForeName { get; set; }

        [XmlElement(ElementName = "surname")]
        public string Surname { get; set; }

        [XmlElement(ElementName = "email")]
        public string Email { get; set; }

        [XmlElement(ElementName = "department")]
        public string Department { get; set; }

        [XmlElement(ElementName = "employee_id")]
        public string EmployeeId { get; set; }

        [XmlElement(ElementName = "start_date")]
        public string StartDate { get; set; }


        [XmlElement(ElementName = "employee_type")]
        public string EmployeeType { get; set; }

        [XmlElement(ElementName = "country")]
        public string Country { get; set; }

        [XmlElement(ElementName = "job_title")]
        public string JobTitle { get; set; }

        [XmlElement(ElementName = "manager")]
        public string Manager { get; set; }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor.
        /// </summary>
        public EmployeeXmlModel() { }
        public EmployeeXmlModel(ManagerManagedCsvModel managerCsvModel)
        {
            Country = managerCsvModel.Country;
            ForeName = managerCsvModel.FirstName;
            Surname = managerCsvModel.LastName;
            Email = managerCsvModel.EmailAddress?.ToLower();
            Department = managerCsvModel.Department;
            EmployeeId = managerCsvModel.EmployeeID?.ToLower();
            StartDate = managerCsvModel.StartDate;
            // Both flags must parse, so each manager-managed row needs usable IsManager and
            // IsContractor values, from the cell or the configured default.
            Manager = GetManagerValue(managerCsvModel.IsManager);
            EmployeeType = GetEmployeeType(managerCsvModel.IsContractor);
            JobTitle = managerCsvModel.JobTitle;
        }
        /// <summary>
        /// Company rows carry no IsManager, so Manager stays null and its element is left out.
        /// </summary>
        public EmployeeXmlModel(CompanyManagedCsvModel companyCsvModel)
        {
            Country = companyCsvModel.Country;
            ForeName = companyCsvModel.FirstName;
            Surname = companyCsvModel.LastName;
            Email = companyCsvModel.EmailAddress?.ToLower();
            Department = companyCsvModel.Department;
            EmployeeId = companyCsvModel.EmployeeID?.ToLower();
            StartDate = companyCsvModel.StartDate;
            EmployeeType = GetEmployeeType(companyCsvModel.IsContractor);
            JobTitle = companyCsvModel.JobTitle;
        }

        /// <summary>
        /// Matching ignores case and surrounding spaces: " yes " becomes "YES" and yields
        /// "contractor". Null, blank or any other value, such as "maybe", throws IsContractorError.
        /// </summary>
        private string GetEmployeeType(string isContractor)
        {
            switch (isContractor?.Trim().ToUpper())
            {
                case "1":
                case "TRUE":
                case "YES":
                case "Y":
                    return "contractor";
                case "0":
                case "FALSE":
                case "NO":
                case "N":
                    return "employee";
                default:
                    throw new Exception(ErrorMessageConst.IsContractorError);
            }
        }

        /// <summary>
        /// Accepts the same tokens as GetEmployeeType, so after the manager constructor Manager is
        /// always "1" or "0" and is always serialized.
        /// </summary>
        private string GetManagerValue(string isManager)
        {
            switch (isManager?.Trim().ToUpper())
            {
                case "1":
                case "TRUE":
                case "YES":
                case "Y":
                    return "1";
                case "0":
                case "FALSE":
                case "NO":
                case "N":
                    return "0";
                default:
                    throw new Exception(ErrorMessageConst.IsManagerError);
            }
        }

        /// <summary>
        /// XmlSerializer calls this by convention to decide whether to emit the element.
        /// </summary>
        public bool ShouldSerializeManager()
        {
            return !string.IsNullOrWhiteSpace(Manager);
        }

        public bool ShouldSerializeEmployeeId()
        {
            return !string.IsNullOrWhiteSpace(EmployeeId);
        }

        public bool ShouldSerializeJobTitle()
        {
            return !string.IsNullOrWhiteSpace(JobTitle);
        }

        public bool ShouldSerializeEmail()
        {
            return !string.IsNullOrWhiteSpace(Email);
        }
    }
}
