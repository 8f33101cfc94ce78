/*
 * Checks ‘validate’ and ‘upload’ by writing a small CSV to a fresh temp folder and running the
 * program on it, with the config changed per case. Validation is expected to leave employees.xml,
 * plus positions.xml for the Company hierarchy, or a single error_*.txt beside the CSV. Upload
 * results are found by searching the shared mail and received folders under Stubs for the per-test
 * id, which appears in the notification address and in the employee emails and IDs.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Xunit;
using static TelraVex.Tests.TelraVexRunner;

namespace TelraVex.Tests
{
    public class FileCommandTests
    {
        /// <summary>
        /// The two headers differ only in the eighth column: ‘Is Manager?’ for the Manager
        /// hierarchy and ‘Reports To’ for the Company one.
        /// </summary>
        private const string ManagerHeader = "First Name,Last Name,Email,Department,Employee ID,Job Title,Start Date,Is Manager?,Is Contractor?";
        private const string CompanyHeader = "First Name,Last Name,Email,Department,Employee ID,Job Title,Start Date,Reports To,Is Contractor?";
        private static readonly Action<XDocument> Company = Setting("hierarchy_type", "Company");
        /// <summary>
        /// A new id and folder are made for each test instance, so the error file count and the
        /// shared-folder searches only ever see this test's output.
        /// </summary>
        private readonly string _id = Guid.NewGuid().ToString("N");
        private readonly string _folder = Directory.CreateTempSubdirectory("telravex-csv-").FullName;

        public FileCommandTests() => StartStubs();

        /// <summary>
        /// Ada's email and ID are mixed case while the tests expect lower case in the XML, e.g.
        /// E100 becomes e100. Alan's ‘n’ and ‘1’ are expected to give manager 0 and a contractor
        /// employee type.
        /// </summary>
        private string ManagerCsv => $"{ManagerHeader}\nAda,Lovelace,Ada.{_id}@Example.com,Engineering,E100,CTO,2020-01-06,yes,no\nAlan,Turing,alan@example.com,Engineering,E101,Engineer,2021-03-01,n,1";
        /// <summary>
        /// Ada's blank ‘Reports To’ marks the top of the hierarchy, and Alan reports to E100, which
        /// the tests expect to give parent_position_id e100.
        /// </summary>
        private string CompanyCsv => $"{CompanyHeader}\nAda,Lovelace,ada.{_id}@example.com,Engineering,E100,CTO,2020-01-06,,no\nAlan,Turing,alan@example.com,Engineering,E101,Engineer,2021-03-01,E100,yes";

        private string Command(string command, string csv, Action<XDocument> configure = null)
        {
            File.WriteAllText(Path.Combine(_folder, "staff.csv"), csv);
            // Adding the optional configure delegate runs it after the smtp_to_address Setting; a
            // null configure adds nothing. Since the combined delegate is never null, every call
            // runs a copied build with an edited config.
            return Run(_folder, Setting("smtp_to_address", $"{_id}@example.com") + configure, command, "staff.csv").Trim();
        }

        private string Beside(string name) => File.ReadAllText(Path.Combine(_folder, name));

        /// <summary>
        /// Assert.Single fails on zero or several error files, which the fresh per-test folder
        /// makes meaningful.
        /// </summary>
        private string ErrorFile() => File.ReadAllText(Assert.Single(Directory.GetFiles(_folder, "error_*.txt")));

        private static string Mail(string text) => FileWith(Path.Combine(Stubs, "smtp", "mail", "new"), text);

        private static string Received(string text) => FileWith(Path.Combine(Stubs, "evnemex", "received"), text);

        [Fact]
        public void ValidateManager_WritesEmployeesBesideTheCsv()
        {
            Assert.Equal("Success", Command("validate", ManagerCsv));

            var employees = Beside("employees.xml");
            Assert.Contains($"<email>ada.{_id}@example.com</email>", employees);
            Assert.Contains("<employee_id>e100</employee_id>", employees);
            Assert.Contains("<employee_type>contractor</employee_type>\n    <country>GB</country>\n    <job_title>Engineer</job_title>\n    <manager>0</manager>", employees);
        }

        [Fact]
        public void ValidateCompany_WritesEmployeesAndPositionsBesideTheCsv()
        {
            Assert.Equal("Success", Command("validate", CompanyCsv, Company));

            Assert.Contains($"<email>ada.{_id}@example.com</email>", Beside("employees.xml"));
            Assert.Contains("<country>GB</country>\n    <job_title>Engineer</job_title>", Beside("employees.xml"));
            Assert.Contains("<root>\n    <position_title>CTO</position_title>\n    <position_id>e100</position_id>\n    <employee_id>e100</employee_id>\n  </root>", Beside("positions.xml"));
            Assert.Contains("<parent_position_id>e100</parent_position_id>", Beside("positions.xml"));
        }

        [Fact]
        public void UploadManager_SendsEmployeesAndMailsSuccess()
        {
            Assert.Equal("Success", Command("upload", ManagerCsv));

            Assert.Contains("<employees ", Received($"ada.{_id}@example.com"));
            Assert.Contains("<b>staff.csv</b> has been converted and uploaded.", Mail(_id));
        }

        [Fact]
        public void UploadCompany_SendsEmployeesAndPositionsAndMailsSuccess()
        {
            // Replacing ‘E10’ turns E100 into {_id}-0 and E101 into {_id}-1, so the received files
            // can be told apart from other runs by these IDs.
            Assert.Equal("Success", Command("upload", CompanyCsv.Replace("E10", $"{_id}-"), Company));

            Assert.Contains($"<employee_id>{_id}-1</employee_id>", Received($"ada.{_id}@example.com"));
            Assert.Contains("<positions ", Received($"<parent_position_id>{_id}-0</parent_position_id>"));
            Assert.Contains("<b>staff.csv</b> has been converted and uploaded.", Mail(_id));
        }

        [Fact]
        public void UploadWithErrors_WritesErrorFileAndMailsFailure()
        {
            // Only Ada's row contains ‘,no’, so her ‘Is Contractor?’ value becomes ‘maybe’ and
            // Alan's row stays valid.
            Assert.Equal("There are errors in your file, an error file has been generated.", Command("upload", ManagerCsv.Replace(",no", ",maybe")));

            Assert.Contains("The value for ‘Is Contractor?’ is invalid.", ErrorFile());
            Assert.Contains("There was a problem converting file <b>staff.csv</b>", Mail(_id));
            // Null here means no received file holds Ada's email, so nothing was sent once errors
            // were found.
            Assert.Null(Received($"ada.{_id}@example.com"));
        }

        /// <summary>
        /// Each case replaces one substring of the CSV to break a single rule, e.g. ‘,Engineer,’ to
        /// ‘,Engineer,extra,’ gives Alan's row ten values, and the Company cases leave two blank
        /// ‘Reports To’ cells or none.
        /// </summary>
        [Theory]
        [InlineData("Manager", ",Engineer,", ",Engineer,extra,", "A CSV file should have the same number of columns on every row, please check your file and try again.")]
        [InlineData("Manager", ",n,1", ",n,perhaps", "The value for ‘Is Contractor?’ is invalid.")]
        [InlineData("Manager", ",yes,no", ",boss,no", "The value for ‘Is Manager?’ is invalid.")]
        [InlineData("Manager", "2021-03-01", "March 2021", "The 'start_date' element is invalid")]
        [InlineData("Company", ",E100,yes", ",,yes", "The column you have mapped to 'Reports To' should have one blank row for the person at the top of the hierarchy")]
        [InlineData("Company", ",,no", ",E101,no", "The column you have mapped to 'Reports To' should have one blank row for the person at the top of the hierarchy")]
        public void Validate_FileThatBreaksARule_WritesTheReasonToAnErrorFile(string hierarchy, string find, string replace, string reason)
        {
            var csv = hierarchy == "Company" ? CompanyCsv : ManagerCsv;

            Assert.Equal("There are errors in your file, an error file has been generated.", Command("validate", csv.Replace(find, replace), Setting("hierarchy_type", hierarchy)));
            Assert.Contains(reason, ErrorFile());
        }

        [Fact]
        public void Validate_ColumnIndexBeyondTheRow_AsksToCheckTheMapping()
        {
            // Department is pointed at index 9, which the test expects to lie beyond the nine
            // values in each row.
            Assert.Equal("There are errors in your file, an error file has been generated.", Command("validate", ManagerCsv, Column("ManagerManagedCsvColumns", "Department", "index", "9")));
            Assert.Contains("Please check all fields in the config are mapped to a valid column (index) in your file", ErrorFile());
        }

        [Fact]
        public void Validate_EmployeeIdFilter_KeepsTheMatchingPart()
        {
            // The filter [0-9]+ keeps only the digits of E100, giving 100.
            Assert.Equal("Success", Command("validate", ManagerCsv, Column("ManagerManagedCsvColumns", "EmployeeID", "filter", "[0-9]+")));
            Assert.Contains("<employee_id>100</employee_id>", Beside("employees.xml"));
        }

        [Theory]
        [InlineData("validate")]
        [InlineData("upload")]
        public void FileCommands_WithoutAFile_SayWhatIsMissing(string command)
        {
            // Runs the build's own config; the second call names a file that the fresh folder does
            // not contain.
            Assert.Equal("This command requires you to specify a file, please try again.", Run(_folder, null, command).Trim());
            Assert.Equal("This file missing.csv was not found, please check the filename and try again.", Run(_folder, null, command, "missing.csv").Trim());
        }
    }
}
