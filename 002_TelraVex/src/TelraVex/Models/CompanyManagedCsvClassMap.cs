/*
 * Builds the CsvHelper mapping for company-managed rows from the CompanyManagedCsvColumns section.
 * Each property is bound to the column index configured under its field name. Employee ID, job
 * title and ReportsTo pass through RegexFormatConverter, which can trim them to a pattern match.
 * Country and IsContractor may come from a configured default instead of a column. Any missing
 * section, field entry or required index turns into one CheckFieldsError exception.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Configuration;
using TelraVex.Helpers;

namespace TelraVex.Models
{
    public class CompanyManagedCsvClassMap : ClassMap<CompanyManagedCsvModel>
    {
        private EvnemexAppSettings evnemexAppSettings = new EvnemexAppSettings(ConfigurationManager.AppSettings);
        /// <summary>
        /// The as cast gives null when the section is absent, and the first use inside the try then
        /// throws into the generic error.
        /// </summary>
        private ColumnsConfigurationSection companyManagedCsvColumns = ConfigurationManager.GetSection("CompanyManagedCsvColumns") as ColumnsConfigurationSection;

        public CompanyManagedCsvClassMap()
        {
            try
            {
                var config = companyManagedCsvColumns.Columns.Cast<IColumnElement>().ToList();
                // First throws when no column entry has this field, and .Value throws when the
                // entry has no index; both end in the catch.
                Map(m => m.FirstName).Index(config.First(x => x.Field == "FirstName").Index.Value);
                Map(m => m.LastName).Index(config.First(x => x.Field == "LastName").Index.Value);
                Map(m => m.EmailAddress).Index(config.First(x => x.Field == "EmailAddress").Index.Value);
                Map(m => m.Department).Index(config.First(x => x.Field == "Department").Index.Value);
                var employeeIdConfig = config.First(x => x.Field == "EmployeeID");
                // The configured filter is stored as the format, which RegexFormatConverter reads
                // back as its pattern.
                Map(m => m.EmployeeID).Index(employeeIdConfig.Index.Value).TypeConverterOption.Format(employeeIdConfig.Filter).TypeConverter<RegexFormatConverter>();
                var jobTitleConfig = config.First(x => x.Field == "JobTitle");
                Map(m => m.JobTitle).Index(jobTitleConfig.Index.Value).TypeConverterOption.Format(jobTitleConfig.Filter).TypeConverter<RegexFormatConverter>();
                Map(m => m.StartDate).Index(config.First(x => x.Field == "StartDate").Index.Value);
                var country = config.First(x => x.Field == "Country");
                if (!string.IsNullOrWhiteSpace(country.Default))
                {
                    // A non-blank default wins even when an index is also set: Constant gives
                    // every row that Country and ignores the column.
                    Map(m => m.Country).Optional().Default(country.Default).Constant(country.Default);
                }
                else if(country.Index != null)
                {
                    // Reached only when Default is blank; when Index is null too, Country gets no
                    // mapping and stays null.
                    Map(m => m.Country).Index(country.Index.Value).Default(country.Default);
                }
               
                var reportsToConfig = config.First(x => x.Field == "ReportsTo");
                // ReportsTo's index is mandatory, since CsvToXmlHelper needs it to find the root
                // and link parents.
                Map(m => m.ReportsTo).Index(reportsToConfig.Index.Value).TypeConverterOption.Format(reportsToConfig.Filter).TypeConverter<RegexFormatConverter>();
                var isContractorConfig = config.First(x => x.Field == "IsContractor");
                if (isContractorConfig.Index != null)
                {
                    // Default is used when the cell in this column is empty.
                    Map(m => m.IsContractor).Index(isContractorConfig.Index.Value).Default(isContractorConfig.Default);
                }
                else
                {
                    // With no column, Optional keeps a missing field from failing the read and
                    // Default supplies the value.
                    Map(m => m.IsContractor).Optional().Default(isContractorConfig.Default);
                }

            }
            catch (Exception)
            {
                throw new Exception(ErrorMessageConst.CheckFieldsError);
            }
        }
    }

    public class RegexFormatConverter : DefaultTypeConverter
    {
        /// <summary>
        /// Returns the raw text when no filter is configured. Otherwise it returns the first match
        /// of the filter pattern, e.g. "\d+" on "EMP 0042" gives "0042". A text with no match gives
        /// an empty string, and blank text gives null. An invalid pattern throws from the Regex
        /// constructor.
        /// </summary>
        public override object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
        {
            var example = memberMapData.TypeConverterOptions.Formats?.FirstOrDefault();
            if (string.IsNullOrWhiteSpace(example))
            {
                return text;
            }


            string result = null;

            if (example != null && !string.IsNullOrWhiteSpace(text))
            {
                var regEx = new Regex(example);
                result = regEx.Match(text)?.Value;
            }

            return result;
        }
    }
}
