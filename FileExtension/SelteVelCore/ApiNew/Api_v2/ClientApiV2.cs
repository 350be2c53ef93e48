/*
 * Declares the v2 REST endpoints as shared descriptor objects grouped by HTTP verb under
 * ClientApiV2, plus the UrlParam subclasses that fill each endpoint's path and query string. Each
 * descriptor pairs a path pattern with a request type, a response type and, for most, a UrlParam
 * type. A placeholder in braces such as {productId} must match the name of a [UrlReplaceUrl]
 * member of that type, and [UrlField] members become query parameters. The id-list params override
 * MakePrefix to append repeated id= entries after the attribute-driven query. NoResponse and
 * NoParams fill type slots where an endpoint returns nothing or sends nothing.
 */
using System.Collections.Generic;
using System.Text;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;
using JetBrains.Annotations;
using Ru.Seltevel.Data.V2;

namespace FileExtension.SelteVelCore.ApiNew.Api_v2
{
  /// <summary>
  /// One instance per verb class, created once through static field initializers, so callers reach
  /// endpoints as ClientApiV2.Get.users and similar.
  /// </summary>
  public static class ClientApiV2
  {
    public static Get Get = new Get();
    public static Post Post = new Post();
    public static Put Put = new Put();
    public static Delete Delete = new Delete();
  }

  public class Delete
  {
    /// <summary>
    /// Takes ProductIdInUrl, whose constructor requires the id that replaces {productId}.
    /// </summary>
    public ApiDeleteMethod<NoParams, NoResponse, ProductIdInUrl> delete_product =
      new ApiDeleteMethod<NoParams, NoResponse, ProductIdInUrl>("/api/v2/products/{productId}");
      
      
    /// <summary>
    /// Both placeholders are filled from ProductIdIdAttachmentIdParam; a member left null is not
    /// collected, so its placeholder stays literally in the path.
    /// </summary>
    public ApiDeleteMethod<NoParams, NoResponse, ProductIdIdAttachmentIdParam> delete_attachment_file_product =
      new ApiDeleteMethod<NoParams, NoResponse, ProductIdIdAttachmentIdParam>("/api/v2/products/{productId}/attach/{attachmentId}");
  }

  public class Get
  {
    public ApiGetMethod<NoParams, PermissionGetAllResponse> permissions =
      new ApiGetMethod<NoParams, PermissionGetAllResponse>("/api/v2/admin/permissions");

    public ApiGetMethod<NoParams, RoleGetAllResponse> roles =
      new ApiGetMethod<NoParams, RoleGetAllResponse>("/api/v2/admin/roles");

    /// <summary>
    /// Only non-null members are emitted, so a request with just page=1 becomes
    /// /api/v2/users?page=1, and setting id adds id=4 or similar to the same query.
    /// </summary>
    public ApiGetMethod<NoParams, UserGetAllResponse, SortPageSizeUrlIdParam> users =
      new ApiGetMethod<NoParams, UserGetAllResponse, SortPageSizeUrlIdParam>("/api/v2/users");

    public ApiGetMethod<NoParams, SofaGetAllResponse, SortPageSizeUrlParam> sofas =
      new ApiGetMethod<NoParams, SofaGetAllResponse, SortPageSizeUrlParam>("/api/v2/resources/sofas");

    public ApiGetMethod<NoParams, FabricGetAllResponse, SortPageSizeUrlParam> fabrics =
      new ApiGetMethod<NoParams, FabricGetAllResponse, SortPageSizeUrlParam>("/api/v2/resources/fabrics");

    public ApiGetMethod<NoParams, FabricCollectionsGetAllResponse, SortPageSizeUrlParam> collections =
      new ApiGetMethod<NoParams, FabricCollectionsGetAllResponse, SortPageSizeUrlParam>("/api/v2/resources/collections");

    public ApiGetMethod<NoParams, ProjectGetAllResponse, SortPageSizeUrlParam> projects_list =
      new ApiGetMethod<NoParams, ProjectGetAllResponse, SortPageSizeUrlParam>("/api/v2/projects/list");

    public ApiGetMethod<NoParams, DistributorGetAllResponse, SortPageSizeUrlParam> distributors =
      new ApiGetMethod<NoParams, DistributorGetAllResponse, SortPageSizeUrlParam>("/api/v2/projects_list");

    public ApiGetMethod<NoParams, ProductCategoryGetAllResponse, SortPageSizeUrlParam> categories =
      new ApiGetMethod<NoParams, ProductCategoryGetAllResponse, SortPageSizeUrlParam>("/api/v2/categories/list");

    /// <summary>
    /// ProductListParam adds categoryId, headerOnly and requireOfferId as query fields; nullable
    /// bools print through ToString, so headerOnly=true appears as headerOnly=True.
    /// </summary>
    public ApiGetMethod<NoParams, ProductGetAllResponse, ProductListParam> products_list =
      new ApiGetMethod<NoParams, ProductGetAllResponse, ProductListParam>("/api/v2/products/list");

    /// <summary>
    /// Same path as products_list, but SortPageSizeUrlIdsParam appends one id= pair per element of
    /// ids after the other query fields.
    /// </summary>
    public ApiGetMethod<NoParams, ProductGetAllResponse, SortPageSizeUrlIdsParam> products_list_by_ids =
      new ApiGetMethod<NoParams, ProductGetAllResponse, SortPageSizeUrlIdsParam>("/api/v2/products/list");



    /// <summary>
    /// ProjectIdInUrl puts projectId into the path and sends modifiedAfter as a query field only
    /// when it is set.
    /// </summary>
    public ApiGetMethod<NoParams, ProjectDto, ProjectIdInUrl> project_by_id =
      new ApiGetMethod<NoParams, ProjectDto, ProjectIdInUrl>("/api/v2/projects/get/{projectId}");

    public ApiGetMethod<NoParams, ProductDtoList, ProjectIdInUrl> product_in_project =
      new ApiGetMethod<NoParams, ProductDtoList, ProjectIdInUrl>("/api/v2/projects/{projectId}/products/list");

    public ApiGetMethod<NoParams, ProjectDtoList, IdModifiedAfterParam> user_projects_list =
      new ApiGetMethod<NoParams, ProjectDtoList, IdModifiedAfterParam>("/api/v2/user/projects/list");

    public ApiGetMethod<NoParams, UserInfoDto> user_current_get_info =
      new ApiGetMethod<NoParams, UserInfoDto>("/api/v2/user");

    public ApiGetMethod<NoParams, ProjectsPermissionsDto, SortPageSizeUrlIdsParam> user_projects_permissions =
      new ApiGetMethod<NoParams, ProjectsPermissionsDto, SortPageSizeUrlIdsParam>("/api/v2/user/projects/permissions");

    /// <summary>
    /// The constructor takes the single query value; a null modifiedAfter leaves the URL with no
    /// query string at all.
    /// </summary>
    public ApiGetMethod<NoParams, UserUpdateResponseDto, ModifiedAfterParam> user_changes =
      new ApiGetMethod<NoParams, UserUpdateResponseDto, ModifiedAfterParam>("/api/v2/user/changes");

    // /api/v2/.../changes
    public ApiGetMethod<NoParams, ResourceChangesDto, ModifiedAfterParam> products_changes =
      new ApiGetMethod<NoParams, ResourceChangesDto, ModifiedAfterParam>("/api/v2/products/changes");

    public ApiGetMethod<NoParams, ResourceChangesDto, ModifiedAfterParam> projects_changes =
      new ApiGetMethod<NoParams, ResourceChangesDto, ModifiedAfterParam>("/api/v2/projects/changes");

    public ApiGetMethod<NoParams, ProductDtoList, ProjectIdInUrl> user_products =
      new ApiGetMethod<NoParams, ProductDtoList, ProjectIdInUrl>("/api/v2/user/products/list");

    /// <summary>
    /// IdsParams&lt;string&gt; builds the query only from ids, e.g. ids "A1" and "B2" give
    /// /api/v2/products/findByOfferId?id=A1&amp;id=B2.
    /// </summary>
    public ApiGetMethod<NoParams, ProductDtoList, IdsParams<string>> products_by_offer_id =
      new ApiGetMethod<NoParams, ProductDtoList, IdsParams<string>>("/api/v2/products/findByOfferId");

    public ApiGetMethod<NoParams, ManufacturerGetAllResponse, SortPageSizeUrlParam> manufacturers =
      new ApiGetMethod<NoParams, ManufacturerGetAllResponse, SortPageSizeUrlParam>("/api/v2/manufacturers");
    
    public ApiGetMethod<NoParams, DiskItemDto, PathParam> disk =
      new ApiGetMethod<NoParams, DiskItemDto, PathParam>("/api/v2/disk");
    
    public ApiGetMethod<NoParams, CityListDto> city_all =
      new ApiGetMethod<NoParams, CityListDto>("/api/v2/city");
  }

  /// <summary>
  /// The first type argument is the request type; products_upload_image and add_product_in_project
  /// use NoParams and take their input from the URL parameters alone.
  /// </summary>
  public class Post
  {
    public ApiPostMethod<LoginRequest, LoginResponse> login =
      new ApiPostMethod<LoginRequest, LoginResponse>("/api/v2/auth/login");

    public ApiPostMethod<UserCreateRequest, NoResponse> users =
      new ApiPostMethod<UserCreateRequest, NoResponse>("/api/v2/users");

    public ApiPostMethod<ProjectInfoDto, ProjectIdDto> projects_create =
      new ApiPostMethod<ProjectInfoDto, ProjectIdDto>("/api/v2/projects/create");

    public ApiPostMethod<NoParams, ImageDto, ProductIdInUrl> products_upload_image =
      new ApiPostMethod<NoParams, ImageDto, ProductIdInUrl>("/api/v2/products/{productId}/image");
    
    

    public ApiPostMethod<ProductDto, ProductIdDto> create_new_product = 
      new ApiPostMethod<ProductDto, ProductIdDto>("/api/v2/products/create");

    /// <summary>
    /// Both members of ProjectIdProductIdInUrl are plain ints, so both placeholders are always
    /// replaced, with 0 for a member never assigned.
    /// </summary>
    public ApiPostMethod<NoParams, ProductIdDto, ProjectIdProductIdInUrl> add_product_in_project = 
      new ApiPostMethod<NoParams, ProductIdDto, ProjectIdProductIdInUrl>("/api/v2/projects/{projectId}/products/add/{productId}");

    public ApiPostMethod<EmailDto, NoResponse> send_email = 
      new ApiPostMethod<EmailDto, NoResponse>("/api/v2/email/send");

    public ApiPostMethod<ProductDto, ProductIdDto> create = 
      new ApiPostMethod<ProductDto, ProductIdDto>("/api/v2/products/create");
    
    /// <summary>
    /// Combines a ProductVariantDto request with {productId} supplied by ProductIdInUrl.
    /// </summary>
    public ApiPostMethod<ProductVariantDto, ProductVariantIdDto, ProductIdInUrl> 
      create_variants = 
        new ApiPostMethod<ProductVariantDto, ProductVariantIdDto, ProductIdInUrl>(
          "/api/v2/products/{productId}/variants/create");
  }

  public class Put
  {
    public ApiPutMethod<ProductCategoryDtoList, NoResponse> categoriesCreateOrUpdate =
      new ApiPutMethod<ProductCategoryDtoList, NoResponse>("/api/v2/categories/createOrUpdate");

    /// <summary>
    /// LoginInUrl.login defaults to an empty string rather than null, so it is always collected and
    /// {login} is always replaced.
    /// </summary>
    public ApiPutMethod<UserRolesSetRequest, NoResponse, LoginInUrl> roles =
      new ApiPutMethod<UserRolesSetRequest, NoResponse, LoginInUrl>("/api/v2/users/{login}/roles");

    public ApiPutMethod<UserPermissionDto, NoResponse, ProjectIdInUrl> project_update =
      new ApiPutMethod<UserPermissionDto, NoResponse, ProjectIdInUrl>("/api/v2/projects/{projectId}/users");

    /// <summary>
    /// RoleIdInUrl's constructor takes the roleId for {roleId}; a null roleId is skipped and the
    /// placeholder stays in the path.
    /// </summary>
    public ApiPutMethod<RoleUpdateRequest, NoResponse, RoleIdInUrl> roles_update =
      new ApiPutMethod<RoleUpdateRequest, NoResponse, RoleIdInUrl>("/api/v2/admin/roles/{roleId}");

    public ApiPutMethod<ProductDto, NoResponse> product_update =
      new ApiPutMethod<ProductDto, NoResponse>("/api/v2/products/update");

    public ApiPutMethod<ManufacturerDto, NoResponse> manufacturers =
      new ApiPutMethod<ManufacturerDto, NoResponse>("/api/v2/manufacturers");
  }

  /// <summary>
  /// Protobuf message for endpoints with no response body: MergeFrom reads nothing from the stream,
  /// WriteTo writes nothing, and CalculateSize reports 0.
  /// </summary>
  public class NoResponse : IMessage
  {
    /// <summary>
    /// Never assigned, so this returns null.
    /// </summary>
    public MessageDescriptor Descriptor { get; }

    public void MergeFrom(CodedInputStream input)
    {
    }

    public void WriteTo(CodedOutputStream output)
    {
    }

    public int CalculateSize()
    {
      return 0;
    }
  }

  /// <summary>
  /// Base for paged lists; each of sort, page and size is emitted only when non-null, e.g. page=2
  /// and size=25 alone yield just those two query pairs.
  /// </summary>
  public class SortPageSizeUrlParam : UrlParam
  {
    [UrlField] [CanBeNull] public string sort;
    [UrlField] public int? page;
    [UrlField] public int? size;
  }

  /// <summary>
  /// Adds requireOfferId on top of the id-list behaviour inherited from SortPageSizeUrlIdsParam.
  /// </summary>
  public class ListGetParam : SortPageSizeUrlIdsParam
  {
    [UrlField]
    public bool? requireOfferId = null;
  }

  public class ProductListParam : SortPageSizeUrlParam
  {
    [UrlField] public int? categoryId;
    [UrlField] public bool? headerOnly;
    [UrlField] public bool? requireOfferId;
  }

  public class SortPageSizeUrlIdParam : SortPageSizeUrlParam
  {
    [UrlField] public int? id;
  }

  /// <summary>
  /// All three members are [UrlField] query parameters; none of them replaces a path placeholder.
  /// </summary>
  public class ProductIdIdModifiedAfterParam : UrlParam
  {
    [UrlField] public int? projectId;
    [UrlField] public int? id;
    [UrlField] public string modifiedAfter;
  }
  
  
  public class ProductIdIdAttachmentIdParam : UrlParam
  {
    [UrlReplaceUrl]
    public int? productId;
    [UrlReplaceUrl]
    public int? attachmentId;
  }
     
  

  public class ModifiedAfterParam : UrlParam
  {
    [UrlField] public string modifiedAfter;

    public ModifiedAfterParam(string modifiedAfter)
    {
      this.modifiedAfter = modifiedAfter;
    }
  }

  public class IdModifiedAfterParam : UrlParam
  {
    [UrlField] public int? id;
    [UrlField] public string modifiedAfter;
    /// <summary>
    /// Because shortly is a non-nullable bool it is never skipped, so every request carries
    /// shortly=True or shortly=False, e.g. ?shortly=False when nothing else is set.
    /// </summary>
    [UrlField] public bool shortly;
  }

  /// <summary>
  /// Builds its query from ids alone: CreateFinalString here does not run the attribute collection,
  /// so dictParams stays empty unless filled elsewhere.
  /// </summary>
  public class IdsParams<T> : UrlParam
  {
    public IEnumerable<T> ids;

    /// <summary>
    /// With dictParams empty, count is 0 and the first id opens the query with ?; when ids is null
    /// the bare pattern is returned.
    /// </summary>
    protected override string MakePrefix()
    {
      var patternString = urlPattern;
      var count = SetPrefixInString(ref patternString);
      if (ids != null)
      {
        var result = new StringBuilder();
        var i = 0;
        foreach (var id in ids)
        {
          // The ? is needed only when no earlier query pair exists; every later id, or the first
          // after existing pairs, continues with &.
          if (i == 0 && count == 0)
          {
            result.Append("?");
          }
          else
          {
            result.Append("&");
          }
          result.Append($"id={id}");
          i++;
        }

        patternString += result;
      }

      return patternString;
    }

    public override string CreateFinalString()
    {
      return MakePrefix();
    }
  }

  /// <summary>
  /// Extends ProductListParam with a list of int ids emitted as repeated id= pairs after the
  /// attribute-driven query.
  /// </summary>
  public class SortPageSizeUrlIdsParam : ProductListParam
  {
    public IEnumerable<int> ids;

    /// <summary>
    /// SetPrefixInString appends the [UrlField] pairs and returns how many were written, which
    /// decides whether the first id uses ? or &amp;; this override does not call SetValuesInString,
    /// so braces in the pattern are left as they are.
    /// </summary>
    protected override string MakePrefix()
    {
      var patternString = urlPattern;
      var count = SetPrefixInString(ref patternString);
      if (ids != null)
      {
        var result = new StringBuilder();
        var i = 0;
        foreach (var id in ids)
        {
          // E.g. size=20 with ids 3 and 7 gives /api/v2/products/list?size=20&id=3&id=7; with no
          // other fields set it is /api/v2/products/list?id=3&id=7.
          if (i == 0 && count == 0)
          {
            result.Append("?");
          }
          else
          {
            result.Append("&");
          }

          result.Append($"id={id}");
          i++;
        }

        patternString += result;
      }

      return patternString;
    }

    public override string CreateFinalString()
    {
      // Called for its side effect of filling dictParams and dictReplaced; its returned string is
      // discarded and the URL is rebuilt by the override above.
      base.CreateFinalString();
      return MakePrefix();
    }
  }

  public class LoginInUrl : UrlParam
  {
    [UrlReplaceUrl] public string login = "";
  }

  public class ProjectIdProductIdInUrl : UrlParam
  {
    [UrlReplaceUrl] public int projectId;
    [UrlReplaceUrl] public int productId;
  }
  /// <summary>
  /// projectId is a string, so leaving it null leaves {projectId} unreplaced in the path.
  /// </summary>
  public class ProjectIdInUrl : UrlParam
  {
    [UrlReplaceUrl] public string projectId;
    [UrlField] public string modifiedAfter;
  }

  public class ProductIdInUrl : UrlParam
  {
    [UrlReplaceUrl] public int productId;

    public ProductIdInUrl(int productId)
    {
      this.productId = productId;
    }
  }

  public class RoleIdInUrl : UrlParam
  {
    [UrlReplaceUrl] public string roleId;

    public RoleIdInUrl(string roleId)
    {
      this.roleId = roleId;
    }
  }

  /// <summary>
  /// Keeps id in a private field, which the public-only reflection in UrlParam never sees.
  /// </summary>
  public class IdUrlParamV1 : UrlParam
  {
    private string id = "";

    public IdUrlParamV1(string id)
    {
      this.id = id;
    }

    /// <summary>
    /// Appends id=value directly to urlPattern with no separator, so the pattern must already end
    /// with ? or &amp;, e.g. /x? with id 12 gives /x?id=12.
    /// </summary>
    protected override string MakePrefix()
    {
      return urlPattern + "id=" + id;
    }

    public override string CreateFinalString()
    {
      AddValueToParamDict("id", id);
      return MakePrefix();
    }
  }
}
