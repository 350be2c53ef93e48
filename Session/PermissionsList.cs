/*
 * Stores the user's permission strings in a set, which Json.NET serializes through the private
 * field. Callers can ask whether a single permission is held, or whether any of several is held.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Session
{
    public class PermissionsList
    {
        [JsonProperty]
        private HashSet<string> _permissions = new HashSet<string>();
        public bool CheckPermission(string permission)
        {
            return _permissions.Contains(permission);
        }

        /// <summary>
        /// Returns true as soon as any listed permission is held. Null or empty input gives false.
        /// </summary>
        public bool CheckPermission(ICollection<string> permissions)
        {
            if(permissions == null) return false;
            foreach(var per in permissions)
            {
                if(CheckPermission(per))
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsAdmin()
        {
            // True when any of the alternatives in PermissionsNames.admin is held.
            return CheckPermission(PermissionsNames.admin);
        }

        /// <summary>
        /// Null leaves the current permissions in place. Any other collection replaces them, and an
        /// empty collection clears them.
        /// </summary>
        public void SetPermissions(ICollection<string> permissions)
        {
            if (permissions != null)
            {
                _permissions.Clear();
                AddPermissions(permissions);
            }
        }

        public void AddPermissions(ICollection<string> permissions)
        {
            if(permissions != null)
            {
                foreach (var permission in permissions)
                {
                    _permissions.Add(permission);
                }
            }
        }
    }
}
