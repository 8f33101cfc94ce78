/*
 * Builds the CsvHelper mapping for manager-managed rows from the ManagerManagedCsvColumns section.
 * It follows the company map, binding each property to its configured column index and filtering
 * ID and job title through RegexFormatConverter. IsManager is mapped instead of ReportsTo. Any
 * missing section, field entry or required index is turned into one CheckFieldsError exception.
 */
using CsvHelper.Configuration;
using System;
using System.Configuration;
using System.Linq;
using TelraVex.Helpers;

namespace TelraVex.Models
{

    public class ManagerManagedCsvClassMap : ClassMap<ManagerManagedCsvModel>
    {
        private EvnemexAppSettings evnemexAppSettings = new EvnemexAppSettings(ConfigurationManager.AppSettings);
        /// <summary>
        /// The as cast gives null when the section is absent, so the first access inside the try
        /// throws into the generic error.
        /// </summary>
        private ColumnsConfigurationSection managerManagedCsvColumns = ConfigurationManager.GetSection("ManagerManagedCsvColumns") as ColumnsConfigurationSection;
        public ManagerManagedCsvClassMap()
        {
            try
            {
                var config = managerManagedCsvColumns.Columns.Cast<IColumnElement>().ToList();
                // First throws for a missing field entry and .Value for a missing index, and both
                // reach the catch.
                Map(m => m.FirstName).Index(config.First(x => x.Field == "FirstName").Index.Value);
                Map(m => m.LastName).Index(config.First(x => x.Field == "LastName").Index.Value);
                Map(m => m.EmailAddress).Index(config.First(x => x.Field == "EmailAddress").Index.Value);
                Map(m => m.Department).Index(config.First(x => x.Field == "Department").Index.Value);
                var employeeIdConfig = config.First(x => x.Field == "EmployeeID");
                Map(m => m.EmployeeID).Index(employeeIdConfig.Index.Value).TypeConverterOption.Format(employeeIdConfig.Filter).TypeConverter<RegexFormatConverter>();
                var jobTitleConfig = config.First(x => x.Field == "JobTitle");
                Map(m => m.JobTitle).Index(jobTitleConfig.Index.Value).TypeConverterOption.Format(jobTitleConfig.Filter).TypeConverter<RegexFormatConverter>();
                Map(m => m.StartDate).Index(config.First(x => x.Field == "StartDate").Index.Value);
                var country = config.First(x => x.Field == "Country");
                if (!string.IsNullOrWhiteSpace(country.Default))
                {
                    // A non-blank default overrides any index: Constant sets every row's Country
                    // to it.
                    Map(m => m.Country).Optional().Default(country.Default).Constant(country.Default);
                }
                else if (country.Index != null)
                {
                    // Used only when Default is blank; with no index either, Country is left
                    // unmapped.
                    Map(m => m.Country).Index(country.Index.Value).Default(country.Default);
                }
                var isManagerConfig = config.First(x => x.Field == "IsManager");
                if (isManagerConfig.Index != null)
                {
                    // Default fills empty cells; a column is optional for IsManager because a
                    // default can supply every row.
                    Map(m => m.IsManager).Index(isManagerConfig.Index.Value).Default(isManagerConfig.Default);
                }
                else
                {
                    // Optional stops a missing field from failing the read, leaving the default,
                    // which GetManagerValue must still accept.
                    Map(m => m.IsManager).Optional().Default(isManagerConfig.Default);
                }
                var isContractorConfig = config.First(x => x.Field == "IsContractor");
                if (isContractorConfig.Index != null)
                {
                    Map(m => m.IsContractor).Index(isContractorConfig.Index.Value).Default(isContractorConfig.Default);
                }
                else
                {
                    Map(m => m.IsContractor).Optional().Default(isContractorConfig.Default);
                }
            }
            catch (Exception)
            {
                throw new Exception(ErrorMessageConst.CheckFieldsError);
            }
        }
    }
}
