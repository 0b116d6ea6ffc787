// Stand-in for the ordering web API the client (MellaniaClient) calls under /v1.1/: a small ASP.NET Core server
// whose in-memory state is seeded from seed.json. PUT and DELETE arrive as POST with X-HTTP-Method-Override, every
// request needs a `key` query parameter, and errors are HTTP 400 with {"num":…,"message":…}.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace OrderingApi
{
    public static class OrderingApiServer
    {
        // Builds a server with its own fresh state; the caller starts it (Run, or StartAsync and read Urls).
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.Converters.Add(new ApiDateConverter()));
            var state = new OrderingState(Path.Combine(AppContext.BaseDirectory, "seed.json"));
            builder.Services.AddSingleton(state);

            var app = builder.Build();
            // This gate lets one request run at a time, so two handlers never touch the shared
            // in-memory state at once; a live ordering service serves requests side by side.
            var gate = new SemaphoreSlim(1);
            app.Use(async (context, next) =>
            {
                var request = context.Request;
                if (request.Method == HttpMethods.Post && request.Headers.TryGetValue("X-HTTP-Method-Override", out var method))
                    request.Method = method.ToString().ToUpperInvariant();

                await gate.WaitAsync();
                try
                {
                    // Any non-blank key passes here; a live ordering service accepts only keys it
                    // has issued and rejects the rest.
                    if (string.IsNullOrWhiteSpace(request.Query["key"]))
                        throw new OrderingApiError(400, 3, "A valid API key is required.");
                    await next(context);
                }
                catch (OrderingApiError error)
                {
                    await WriteError(context, error.Status, error.Num, error.Message);
                }
                catch (Exception error) when (error is JsonException || error is FormatException || error is ArgumentException
                    || error is InvalidOperationException || error is OverflowException || error is KeyNotFoundException)
                {
                    await WriteError(context, 400, 1, "The request is not valid: " + error.Message);
                }
                finally
                {
                    gate.Release();
                }
            });
            app.UseRouting();

            var api = app.MapGroup("/v1.1");
            MapRestaurants(api, state);
            MapBaskets(api, state);
            MapOrders(api, state);
            MapUsers(api, state);
            api.MapPost("feedback", async (HttpRequest r) => state.SubmitFeedback(await Body(r)));
            api.MapPost("metrics", async (HttpRequest r) => state.LogMetrics(await Body(r)));
            return app;
        }

        static Task WriteError(HttpContext context, int status, int num, string message)
        {
            context.Response.Clear();
            context.Response.StatusCode = status;
            return context.Response.WriteAsJsonAsync(new { num, message });
        }

        static async Task<JsonNode> Body(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body);
            var text = await reader.ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text, new JsonNodeOptions { PropertyNameCaseInsensitive = true });
        }

        static void MapRestaurants(RouteGroupBuilder api, OrderingState s)
        {
            api.MapGet("brand", () => s.Brand());
            api.MapGet("restaurants/near", (HttpRequest r) =>
                s.RestaurantsNear(r.Query["lat"], r.Query["long"], r.Query["address"], r.Query["radius"], r.Query["limit"]));
            api.MapGet("restaurants/byslug/{slug}", (string slug) => s.RestaurantBySlug(slug));
            api.MapGet("restaurants/{rid:long}", (long rid) => s.Restaurant(rid));
            api.MapGet("restaurants/{rid:long}/calendars", (long rid, HttpRequest r) => s.Calendars(rid, r.Query["from"], r.Query["to"]));
            api.MapPost("restaurants/{rid:long}/checkdeliverycoverage", async (long rid, HttpRequest r) => s.CheckDeliveryCoverage(rid, await Body(r)));
            api.MapPut("restaurants/{rid:long}/notifyorderingavailable", async (long rid, HttpRequest r) => s.NotifyOrderingAvailable(rid, await Body(r)));
            api.MapGet("restaurants/{rid:long}/menu", (long rid) => s.Menu(rid));
            api.MapGet("restaurants/{rid:long}/disclaimers", (long rid) => s.Disclaimers(rid));
            api.MapGet("products/{pid:long}/options", (long pid) => s.ProductOptionGroups(pid, false));
            api.MapGet("products/{pid:long}/modifiers", (long pid) => s.ProductOptionGroups(pid, true));
            api.MapGet("options/{oid:long}/nested", (long oid) => s.NestedOptionGroups(oid));
            api.MapGet("optiongroups/{gid:long}", (long gid) => s.OptionGroup(gid));
        }

        static void MapBaskets(RouteGroupBuilder api, OrderingState s)
        {
            api.MapPost("baskets/create", async (HttpRequest r) => s.CreateBasket(await Body(r)));
            api.MapPost("baskets/createfromfave", async (HttpRequest r) =>
                s.CreateBasketFromFave(r.Query["authtoken"], await Body(r)));
            api.MapPost("baskets/createfromorder", async (HttpRequest r) =>
                s.CreateBasketFromOrder(r.Query["authtoken"], r.Query["preservetip"], await Body(r)));
            api.MapGet("baskets/{b}", (string b) => s.GetBasket(b));
            api.MapPost("baskets/{b}/validate", (string b, HttpRequest r) => s.ValidateBasket(b, r.Query["checkupsell"]));
            api.MapPost("baskets/{b}/products/batch", async (string b, HttpRequest r) => s.ChangeProducts(b, await Body(r), false));
            api.MapPut("baskets/{b}/products/batch", async (string b, HttpRequest r) => s.ChangeProducts(b, await Body(r), true));
            api.MapDelete("baskets/{b}/products/{line:long}", (string b, long line) => s.RemoveProduct(b, line));
            api.MapPost("baskets/{b}/products/byref", async (string b, HttpRequest r) => s.AddProductByReference(b, await Body(r)));
            api.MapPut("baskets/{b}/timewanted", async (string b, HttpRequest r) => s.SetTimeWanted(b, await Body(r)));
            api.MapDelete("baskets/{b}/timewanted", (string b) => s.SetTimeWantedAsap(b));
            api.MapPut("baskets/{b}/tip", async (string b, HttpRequest r) => s.SetTip(b, await Body(r)));
            api.MapPut("baskets/{b}/coupon", async (string b, HttpRequest r) => s.ApplyCoupon(b, await Body(r)));
            api.MapDelete("baskets/{b}/coupon", (string b) => s.RemoveCoupon(b));
            api.MapPut("baskets/{b}/deliverymode", async (string b, HttpRequest r) => s.SetDeliveryMode(b, await Body(r)));
            api.MapPut("baskets/{b}/deliveryaddress", async (string b, HttpRequest r) => s.SetAddress(b, "delivery", await Body(r)));
            api.MapPut("baskets/{b}/dispatchaddress", async (string b, HttpRequest r) => s.SetAddress(b, "dispatch", await Body(r)));
            api.MapPut("baskets/{b}/customfields", async (string b, HttpRequest r) => s.SetCustomField(b, await Body(r)));
            api.MapDelete("baskets/{b}/customfields/{fid:long}", (string b, long fid) => s.RemoveCustomField(b, fid));
            api.MapPost("baskets/{b}/upsell", async (string b, HttpRequest r) => s.AddUpsells(b, await Body(r)));
            api.MapPost("baskets/{b}/transfer", async (string b, HttpRequest r) => s.Transfer(b, await Body(r)));
            api.MapGet("baskets/{b}/loyaltyschemes", (string b, HttpRequest r) => s.GetLoyaltySchemes(b, r.Query["authtoken"]));
            api.MapPost("baskets/{b}/loyaltyschemes", async (string b, HttpRequest r) => s.CreateLoyaltyMembership(b, await Body(r)));
            api.MapGet("baskets/{b}/loyaltyrewards/qualifying", (string b, HttpRequest r) =>
                s.GetQualifyingRewards(b, r.Query["authtoken"], r.Query["membershipid"]));
            api.MapPut("baskets/{b}/loyaltyrewards/byref", async (string b, HttpRequest r) => s.ApplyRewards(b, await Body(r)));
            api.MapDelete("baskets/{b}/loyaltyrewards/{rid:long}", (string b, long rid) => s.UnApplyReward(b, rid));
            api.MapGet("baskets/{b}/billingschemes", (string b) => s.BillingSchemes(b));
            api.MapGet("baskets/{b}/billingschemes/{sid:long}", (string b, long sid) => s.BillingScheme(b, sid));
            api.MapPost("baskets/{b}/billingschemes/{sid:long}/retrievebalance", async (string b, long sid, HttpRequest r) =>
                s.CardBalance(b, sid, await Body(r)));
            api.MapPost("billingschemes/{sid:long}/binvalidation", async (long sid, HttpRequest r) => s.BinValidation(sid, await Body(r)));
            api.MapPost("baskets/{b}/submit/multiplepayments", async (string b, HttpRequest r) => s.SubmitOrder(b, await Body(r)));
        }

        static void MapOrders(RouteGroupBuilder api, OrderingState s)
        {
            api.MapGet("orders/{oid}", (string oid) => s.GetOrder(oid));
            api.MapGet("orders/{oid}/deliverystatus", (string oid, HttpRequest r) => s.DeliveryStatus(oid, r.Query["authtoken"]));
            api.MapPost("orders/{oid}/cancel", (string oid) => s.CancelOrder(oid));
            api.MapPost("orders/{oid}/edit", (string oid) => s.EditOrder(oid));
            api.MapPost("orders/{oid}/createuser", async (string oid, HttpRequest r) => s.ConvertGuestToUser(oid, await Body(r)));
            api.MapPost("orders/{oid}/arrival", (string oid) => s.NotifyArrival(oid));
            api.MapPost("orders/byid/{oid}/manualfire", async (string oid, HttpRequest r) => s.ManualFire(oid, await Body(r)));
        }

        static void MapUsers(RouteGroupBuilder api, OrderingState s)
        {
            api.MapPost("users/authenticate", async (HttpRequest r) => s.Authenticate(await Body(r)));
            api.MapPost("users/create", async (HttpRequest r) => s.CreateUser(await Body(r)));
            api.MapPost("users/forgotpassword", async (HttpRequest r) => s.ForgotPassword(await Body(r)));
            api.MapGet("users/{tok}", (string tok) => s.GetUser(tok));
            api.MapPut("users/{tok}", async (string tok, HttpRequest r) => s.UpdateUser(tok, await Body(r)));
            api.MapDelete("users/{tok}", (string tok) => s.SignOut(tok));
            api.MapGet("users/{tok}/recentorders", (string tok) => s.RecentOrders(tok));
            api.MapPost("users/{tok}/password", async (string tok, HttpRequest r) => s.ChangePassword(tok, await Body(r)));
            api.MapGet("users/{tok}/contactoptions", (string tok) => s.GetContactOptions(tok));
            api.MapPut("users/{tok}/contactoptions", async (string tok, HttpRequest r) => s.UpdateContactOptions(tok, await Body(r)));
            api.MapGet("users/{tok}/contactdetails", (string tok) => s.GetContactDetails(tok));
            api.MapPut("users/{tok}/contactdetails", async (string tok, HttpRequest r) => s.UpdateContactDetails(tok, await Body(r)));
            api.MapGet("users/{tok}/userdeliveryaddresses", (string tok) => s.DeliveryAddresses(tok));
            api.MapDelete("users/{tok}/userdeliveryaddresses/{id:long}", (string tok, long id) => s.DeleteDeliveryAddress(tok, id));
            api.MapGet("users/{tok}/faves", (string tok) => s.Faves(tok));
            api.MapPost("users/{tok}/faves", async (string tok, HttpRequest r) => s.CreateFave(tok, await Body(r)));
            api.MapDelete("users/{tok}/faves/{id:long}", (string tok, long id) => s.DeleteFave(tok, id));
            api.MapGet("users/{tok}/favelocations", (string tok) => s.FaveLocations(tok));
            api.MapPost("users/{tok}/favelocations/{vid:long}", (string tok, long vid) => s.CreateFaveLocation(tok, vid));
            api.MapDelete("users/{tok}/favelocations/{vid:long}", (string tok, long vid) => s.DeleteFaveLocation(tok, vid));
            api.MapDelete("users/{tok}/billingaccounts/{id:long}", (string tok, long id) => s.DeleteBillingAccount(tok, id));
        }
    }

    // Dates travel as "yyyyMMdd HH:mm" in local wall-clock time.
    class ApiDateConverter : JsonConverter<DateTime>
    {
        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
            DateTime.ParseExact(reader.GetString(), "yyyyMMdd HH:mm", CultureInfo.InvariantCulture);

        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options) =>
            writer.WriteStringValue(value.ToString("yyyyMMdd HH:mm", CultureInfo.InvariantCulture));
    }
}
