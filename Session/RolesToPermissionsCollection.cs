/*
 * Keeps role DTOs keyed by role id on top of EntryDictionaryContainer, and turns a role id into
 * its permission ids.
 */
using System.Collections.Generic;
using System.Linq;
using PelraTro.SelteVelCore.Data;
using Ru.Seltevel.Data.V2;

namespace Session
{
    public class RolesToPermissionsCollection : EntryDictionaryContainer<string,RoleDto>
    {
        /// <summary>
        /// Hides the base indexer so that reading an unknown id returns null instead of going
        /// through the base lookup.
        /// </summary>
        public new RoleDto this[string key]
        {
            get
            {
                TryGetValue(key, out var result);
                return result;
            }
            set => base[key] = value;
        }

        public RoleDto GetRoleById(string id)
        {
            return this[id];
        }

        public string[] GetPermissionsByRoleId(string id)
        {
            if (TryGetValue(id, out var role))
            {
                // Returns the ids of the role's permissions. An unknown role gives an empty array.
                return role.Permissions.Select(x => x.Id).ToArray();
            }

            return System.Array.Empty<string>();
        }

        public void AddRole(RoleDto role)
        {
            // A role whose id is already stored replaces the earlier one.
            this[role.Id] = role;
        }

        public new void Clear()
        {
            base.Clear();
        }
        public override void SetEntries(IReadOnlyCollection<RoleDto> roles, bool isClear = true)
        {
            // With isClear false, the given roles are merged into the existing ones, and matching
            // ids are overwritten.
            if (isClear) Clear();
            foreach (var role in roles)
                AddRole(role);
        }

        public RolesToPermissionsCollection(string fileJsonName) : base(fileJsonName)
        {
        }
    }
}
