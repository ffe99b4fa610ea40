/*
 * Stores each user group's Permissions in data/permissions.json and finds them by user group id.
 */
namespace StatiGen.Umbraco.Services.Permissions
{
    using StatiGen.Core.Repositories;
    using StatiGen.Core.Services;
    using StatiGen.Umbraco.Models.Permissions;

    public interface IPermissionRepository : IRepository<Permissions>
    {
        Permissions? GetByUserGroupId(int userGroupId);
    }

    public class PermissionRepository : JsonRepository<Permissions>, IPermissionRepository
    {
        public PermissionRepository(ISettingsService settingsService) : base(settingsService, "permissions")
        {
        }

        /// <summary>
        /// Returns the first matching row, or null when the user group has no entry.
        /// </summary>
        public Permissions? GetByUserGroupId(int userGroupId) => GetAll().FirstOrDefault(x => x.UserGroupId == userGroupId);
    }
}
