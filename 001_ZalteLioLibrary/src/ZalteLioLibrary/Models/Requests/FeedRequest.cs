/*
 * Carries the action and the local XML file path for one feed upload.
 */
namespace ZalteLio.Models.Requests
{
    public class FeedRequest
    {
        public ActionType Action { get; set; }
        public string FilePath { get; set; }
    }
}
