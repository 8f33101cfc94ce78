/*
 * Holds one row of the company-hierarchy CSV as raw strings, filled through a registered class map
 * by the upload and validate commands before XML conversion.
 */
namespace TelraVex.Models
{
    public class CompanyManagedCsvModel
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string Department { get; set; }
        public string EmployeeID { get; set; }
        public string JobTitle { get; set; }
        public string StartDate { get; set; }
        public string Country { get; set; }
        public string ReportsTo { get; set; }
        public string IsContractor { get; set; }
    }
}
