/*
 * Names the permission strings needed for each action. Each array lists alternatives:
 * PermissionsList.CheckPermission over a collection passes when any one of them is held. This lets
 * a user with either a specific permission or a broader one perform the action. For example,
 * writeProduct passes with products:write or with products:admin.
 */
namespace Session
{
    public static class PermissionsNames
    {
        /// <summary>
        /// Either superadmin or roles:admin makes a user an admin.
        /// </summary>
        public static readonly string[] admin = { "superadmin", "roles:admin" };
        public static readonly string[] writeProduct = { "products:write", "products:admin" };
        public static readonly string[] createProduct = {"products:create", "products:admin"};
        public static readonly string[] addProductInProject = { "projects.update", "projects:admin" };
        public static readonly string[] deleteProduct = { "products:delete", "products:admin" };
        public static readonly string[] createLocalFabrics = { "fabric.create-local", "client:test_local_fabric_upload" };
        /// <summary>
        /// Single-entry arrays still go through the any-of check, so they pass only when that one
        /// permission is held.
        /// </summary>
        public static readonly string[] offline_db = { "client:offline_db" };
        public static readonly string[] list_all_projects = { "client:list_all_projects"};
        public static readonly string[] view_self_projects = { "client:view_self_projects" };
        public static readonly string[] view_model_in_technical_fabric = { "client:view_model_in_technical_fabric" };
        public static readonly string[] save_local_variants = { "client:save_local_variants" };
        public static readonly string[] delete_local_variants = { "client:delete_local_variants" };
        public static readonly string[] update_model_in_project = { "client:update_model_in_project" };
        public static readonly string[] add_model_in_ads = { "client:add_model_in_ads" };
        public static readonly string[] remove_fabric_from_project = { "client:remove_fabric_from_project" };
        public static readonly string[] change_rapport_size = { "client:change_rapport_size" };
        public static readonly string[] client_delete_models = { "client:delete_models" };
        public static readonly string[] products_import = {"products:import"};
    }
}
