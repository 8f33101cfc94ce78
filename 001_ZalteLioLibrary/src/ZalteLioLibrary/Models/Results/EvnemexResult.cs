/*
 * Plain result record pairing a success flag with error text, code and message.
 */
namespace ZalteLio.Models.Results
{
    public class EvnemexResult
    {
        public bool Success { get; set; }
        public string Error { get; set; }
        public int ErrorCode { get; set; }
        public string Message { get; set; }
    }
}
