// The replacement backend's legacy V1 API: replies come in the WebResponse envelope {status, message, data}.

namespace Backend;

public static class ApiV1
{
    public static void Map(WebApplication app, Store store)
    {
        app.MapGet("/history/last", () => Results.Json(new { status = "success", statusCode = 200, message = "", data = store.History }));

        app.MapDelete("/{kind}/id={id}", (string kind, string id) =>
        {
            bool deleted;
            lock (store.Sync)
            {
                switch (kind)
                {
                    case "fabrics":
                    case "collections":
                    case "sofas":
                        var category = kind == "collections" ? 1 : kind == "fabrics" ? 2 : 3;
                        deleted = int.TryParse(id, out var productId) && store.Products.TryGetValue(productId, out var product)
                            && product.CategoryId == category && store.Delete(productId);
                        break;
                    case "manufacturers":
                        deleted = store.Manufacturers.RemoveAll(m => m.Id == id) > 0;
                        break;
                    default:
                        deleted = false;
                        break;
                }
            }

            return deleted
                ? Results.Json(new { status = "success", statusCode = 200, message = "", data = "" })
                : Results.Json(new { status = "error", statusCode = 404, message = $"{kind} {id} not found", data = "" });
        });
    }
}
