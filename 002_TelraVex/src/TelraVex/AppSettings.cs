/*
 * Loads the tool's connection, CSV and SMTP options from an appSettings collection into read-only
 * properties, then checks them with two FluentValidation validators. The constructor fills every
 * property once. If a value fails to parse, or hierarchy_type is missing or bad, the constructor
 * reports it on the console and rethrows. SMTP values are read only when smtp_enabled parses to
 * true, so with email off they stay null. ValidateConnection checks only what a server call needs,
 * ValidateSmtp checks the mail settings, and each call builds a fresh validator.
 */
using FluentValidation;
using FluentValidation.Results;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace TelraVex
{
    public class EvnemexAppSettings
    {
        public string Subdomain { get; private set; }
        public string ApiKey { get; private set; }
        public bool CsvHeader { get; private set; }
        public HierarchyTypeEnum HierarchyType { get; private set; }
        public bool SmtpEnabled { get; private set; }
        public string SmtpHost { get; private set; }
        public int? SmtpPort { get; private set; }
        public string SmtpUsername { get; private set; }
        public string SmtpPassword { get; private set; }
        public string SmtpFromAddress { get; private set; }
        public List<string> SmtpToAddress { get; private set; }


        /// <summary>
        /// Constructor based on app.Config appSettings collection
        /// </summary>
        /// <param name="appSettings"></param>
        public EvnemexAppSettings(NameValueCollection appSettings)
        {
            try
            {
                bool boolValue = false;

                // Get returns null for an absent key, and nothing is checked here. Empty or null
                // values are reported later by the connection validator.
                this.Subdomain = appSettings.Get("subdomain");
                this.ApiKey = appSettings.Get("api_key");
                // A missing or non-boolean csv_header leaves the flag false, so CSV files are then
                // read as having no header row.
                bool.TryParse(appSettings.Get("csv_header"), out boolValue);
                this.CsvHeader = boolValue;
                // The value is matched case-insensitively against the enum names. An absent key or
                // unknown name throws, which the catch below reports and rethrows, so
                // hierarchy_type is required even by commands that never read a CSV.
                this.HierarchyType = (HierarchyTypeEnum)Enum.Parse(typeof(HierarchyTypeEnum), appSettings.Get("hierarchy_type"), true);

                boolValue = false;
                bool.TryParse(appSettings.Get("smtp_enabled"), out boolValue);
                this.SmtpEnabled = boolValue;

                if (SmtpEnabled)
                {
                    this.SmtpHost = appSettings.Get("smtp_host");

                    int intValue;
                    // A missing or non-numeric smtp_port leaves SmtpPort null, which the SMTP
                    // validator then reports as not defined.
                    if (int.TryParse(appSettings.Get("smtp_port"), out intValue))
                        this.SmtpPort = intValue;

                    this.SmtpUsername = appSettings.Get("smtp_username");
                    this.SmtpPassword = appSettings.Get("smtp_password");
                    this.SmtpFromAddress = appSettings.Get("smtp_from_address");
                    // Splits on commas, trims each entry and drops blanks, so "p, ,q" becomes
                    // ["p", "q"]. If the key is absent, Split is called on null and the exception
                    // goes to the catch below.
                    this.SmtpToAddress = appSettings.Get("smtp_to_address").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                                                            .Select(x => x.Trim())
                                                            .Where(x => !String.IsNullOrEmpty(x))
                                                            .ToList();
                }
            }
            catch (Exception)
            {
                Console.WriteLine("ERROR : Please verify the AppSettings in the App.config File.");
                // The bare throw keeps the original exception and stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// Validate the Connection App Settings
        /// </summary>
        /// <returns></returns>
        public ValidationResult ValidateConnection() => new EvnemexAppSettingsConnectionValidator().Validate(this);

        /// <summary>
        /// Validate the SMTP App Settings
        /// </summary>
        /// <returns></returns>
        public ValidationResult ValidateSmtp() => new EvnemexAppSettingsSmtpValidator().Validate(this);
    }

    /// <summary>
    /// Checks only the two values a server call needs; an empty string and null both fail NotEmpty.
    /// </summary>
    public class EvnemexAppSettingsConnectionValidator : AbstractValidator<EvnemexAppSettings>
    {
        public EvnemexAppSettingsConnectionValidator()
        {
            RuleFor(x => x.ApiKey).NotEmpty().WithMessage(
                    "The api_key has not been added, please check the config.");

            RuleFor(x => x.Subdomain).NotEmpty().WithMessage("The subdomain has not been added, please check the config file.");
        }
    }

    public class EvnemexAppSettingsSmtpValidator : AbstractValidator<EvnemexAppSettings>
    {
        public EvnemexAppSettingsSmtpValidator()
        {
            // With SMTP disabled this is the only rule that fires, because every other rule is
            // gated by When on SmtpEnabled, so the result then holds a single error.
            RuleFor(x => x.SmtpEnabled).Must(x => x == true).WithMessage("Email sending is not enabled, please check the config file.");
            RuleFor(x => x.SmtpHost).NotEmpty().When(x => x.SmtpEnabled).WithMessage(
                   "The ‘smtp_host’ has not been defined, please check the config.");

            RuleFor(x => x.SmtpPort).NotEmpty().When(x => x.SmtpEnabled).WithMessage(
                   "The ‘smtp_port’ has not been defined, please check the config.");

            RuleFor(x => x.SmtpUsername).NotEmpty().When(x => x.SmtpEnabled).WithMessage(
                   "The ‘smtp_username’ has not been defined, please check the config.");

            RuleFor(x => x.SmtpPassword).NotEmpty().When(x => x.SmtpEnabled).WithMessage(
                   "The ‘smtp_password’ has not been defined, please check the config.");

            RuleFor(x => x.SmtpFromAddress).NotEmpty().When(x => x.SmtpEnabled).WithMessage(
                   "The ‘smtp_from_address’ has not been defined, please check the config.");

            // The format is checked only when a value exists, so an absent from address gives just
            // the "not defined" error above rather than two errors.
            RuleFor(x => x.SmtpFromAddress).EmailAddress().When(x => x.SmtpEnabled && !string.IsNullOrEmpty(x.SmtpFromAddress)).WithMessage(
                   "The ‘smtp_from_address’ is not a valid email address, please check the config.");

            RuleFor(x => x.SmtpToAddress).NotEmpty().When(x => x.SmtpEnabled).WithMessage(
                   "The ‘smtp_to_address’ has not been defined, please check the config.");

            // Checks each recipient separately. The guard keeps the per-item rule off a null or
            // empty list, which the NotEmpty rule above already reports.
            RuleForEach(x => x.SmtpToAddress).EmailAddress().When(x => x.SmtpEnabled && x.SmtpToAddress != null && x.SmtpToAddress.Count > 0).WithMessage(
                   "The ‘smtp_to_address’ is not a valid email address, please check the config.");
        }
    }
}
