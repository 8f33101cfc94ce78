/*
 * Holds the outcome of an employee login: a success flag, error text and code, an employee id,
 * access key and expiry time. ToString renders these fields on one line for display.
 */
using System;
using RestSharp.Deserializers;

namespace ZalteLio.Models.Results
{
    public class EmployeeLoginResult
    {
        public bool Success { get; set; }
        public string Error { get; set; }
        public int ErrorCode { get; set; }

        /// <summary>
        /// RestSharp fills EmployeeId from the employee_id field of the response body.
        /// </summary>
        [DeserializeAs(Name= "employee_id")]
        public string EmployeeId { get; set; }
        public string AccessKey { get; set; }
        public DateTime Expires { get; set; }

        public override string ToString()
        {
            return $"Success: {Success}, " +
                        $"Error: {Error}, " +
                        $"EmployeeId: {EmployeeId}, " +
                        $"AccessKey: {AccessKey}, " +
                        $"Expires: {Expires}";
        }
    }
}
