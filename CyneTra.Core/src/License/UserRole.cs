/*
 * Roles start at 1, so the default value 0 matches no role.
 */
namespace CyneTra.Core.License;

public enum UserRole
{
    SuperAdmin = 1,
    TenantAdmin = 2,
    TenantUser = 3
}
