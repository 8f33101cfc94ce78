/*
 * Holds fixed, user-facing message texts for command, file and field validation errors as
 * compile-time constants.
 */
namespace TelraVex.Helpers
{
    public static class ErrorMessageConst
    {
        /// <summary>
        /// Names the five accepted commands, so the text lists every command the tool accepts.
        /// </summary>
        public const string UnknownCommand = "Unknown command.please use one of the following supported commands ‘test-connection’, ‘test-email’, ‘validate’, ‘upload’ or ‘about’.";
        public const string CommandFileRequired = "This command requires you to specify a file, please try again.";
        public const string ErrorFileGenerated = "There are errors in your file, an error file has been generated.";
        /// <summary>
        /// Used when rows of a CSV file differ in their column count.
        /// </summary>
        public const string ErrorCsvNumberColumns = "A CSV file should have the same number of columns on every row, please check your file and try again.";
        /// <summary>
        /// Lists the accepted true and false spellings for the contractor flag; the manager message
        /// below repeats the same set.
        /// </summary>
        public const string IsContractorError = "The value for ‘Is Contractor?’ is invalid. If the employee is a contractor it should be ‘1', ‘true’, ‘yes’ or 'y'. If the employee is not a contractor it should be ‘0', ‘false’, ‘no’ or 'n'.";
        public const string IsManagerError = "The value for ‘Is Manager?’ is invalid. If the employee is a manager it should be ‘1', ‘true’, ‘yes’ or 'y'. If the employee is not a manager it should be ‘0', ‘false’, ‘no’ or 'n'.";
        /// <summary>
        /// Covers a configured field that has neither a usable column index nor a default value.
        /// </summary>
        public const string CheckFieldsError = "Please check all fields in the config are mapped to a valid column (index) in your file or have a default value defined in your config file.";
    }
}
