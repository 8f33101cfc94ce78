/*
 * Distinguishes the two hierarchy kinds: by manager or by company.
 */
namespace TelraVex
{
    public enum HierarchyTypeEnum
    {
        Manager,
        Company
    }
}
