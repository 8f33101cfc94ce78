/*
 * Enumerations naming a feed action (process or verify) and a feed kind (employee or position).
 */
namespace ZalteLio.Models
{
    public enum ActionType
    {
        Process,
        Verify
    }
    public enum TestFeedType
    {
        Employee,
        Position
    }
}
