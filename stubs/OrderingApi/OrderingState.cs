// Stand-in for the ordering web API's back end: restaurants, menus, baskets, orders and users kept in memory, seeded from seed.json, priced and checked as requests come.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace OrderingApi
{
    public class OrderingApiError : Exception
    {
        public OrderingApiError(int status, int num, string message) : base(message)
        {
            Status = status;
            Num = num;
        }

        public int Status { get; }
        public int Num { get; }
    }

    public class OrderingState
    {
        // Error numbers the client knows (MibeRex ErrorCode).
        const int InvalidRequestFormat = 1;
        const int InvalidAuthenticationToken = 101;
        const int MessageForUser = 200;
        const int InvalidCoupon = 201;
        const int AuthDeclined = 203;
        const int InvalidAvs = 204;
        const int InvalidCvv = 205;
        const int InvalidAdvanceTime = 206;
        const int InvalidReward = 208;
        const int AlreadySubmitted = 209;
        const int PaymentAccountExpired = 214;
        const int PaymentInsufficientBalance = 215;

        const string InProgress = "In Progress";
        const string PendingManualFire = "Pending Manual Fire";
        const string Canceled = "Canceled";
        const string Completed = "Completed";
        static readonly string[] DeliverySteps = { "Pending", "PickupInProgress", "DeliveryInProgress", "Delivered" };
        static readonly string[] HandoffModes = { "pickup", "curbside", "drivethru", "dinein", "delivery", "dispatch" };
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        readonly Seed _seed;
        readonly Dictionary<long, JsonObject> _products = new Dictionary<long, JsonObject>();
        readonly Dictionary<long, JsonObject> _groups = new Dictionary<long, JsonObject>();
        readonly Dictionary<long, JsonObject> _options = new Dictionary<long, JsonObject>();
        readonly Dictionary<long, long> _groupOfOption = new Dictionary<long, long>();
        readonly Dictionary<long, long?> _parentOfGroup = new Dictionary<long, long?>();
        readonly Dictionary<long, long> _productOfGroup = new Dictionary<long, long>();
        long _nextId = 10000;
        long _nextOrderNumber = 50000;

        /// <summary>
        /// Everything the server learns stays in memory and nothing is written back to seed.json,
        /// so a restart returns to the seeded data, unlike a live service, which keeps its orders
        /// and accounts.
        /// </summary>
        public OrderingState(string seedPath)
        {
            _seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedPath),
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            foreach (var product in _seed.Products)
            {
                var id = (long)product["id"];
                _products[id] = product;
                IndexGroups(product["optiongroups"].AsArray(), id, null);
            }
        }

        public Dictionary<string, Basket> Baskets { get; } = new Dictionary<string, Basket>();
        public Dictionary<string, Order> Orders { get; } = new Dictionary<string, Order>();
        public List<User> Users => _seed.Users;
        public List<GiftCard> GiftCards => _seed.GiftCards;
        public List<Membership> Memberships => _seed.Loyalty.Memberships;
        public List<JsonNode> Feedback { get; } = new List<JsonNode>();
        public List<JsonNode> Metrics { get; } = new List<JsonNode>();
        public List<JsonNode> OrderingAvailableRequests { get; } = new List<JsonNode>();
        public List<string> PasswordResetRequests { get; } = new List<string>();

        void IndexGroups(JsonArray groups, long productId, long? parentOption)
        {
            foreach (var group in groups.Cast<JsonObject>())
            {
                var groupId = (long)group["id"];
                _groups[groupId] = group;
                _parentOfGroup[groupId] = parentOption;
                _productOfGroup[groupId] = productId;
                foreach (var option in group["options"].AsArray().Cast<JsonObject>())
                {
                    var optionId = (long)option["id"];
                    _options[optionId] = option;
                    _groupOfOption[optionId] = groupId;
                    if (option["modifiers"] is JsonArray modifiers)
                        IndexGroups(modifiers, productId, optionId);
                }
            }
        }

        #region Helpers

        static OrderingApiError Fail(int num, string message) => new OrderingApiError(400, num, message);

        static OrderingApiError NotFound(string what) => new OrderingApiError(404, InvalidRequestFormat, what + " was not found.");

        static string Str(JsonNode node, string key) => node?[key] is JsonValue value ? value.ToString() : null;

        static decimal Dec(JsonNode node, string key) => node?[key] is JsonValue value ? value.GetValue<decimal>() : 0;

        static long Long(JsonNode node, string key) => node?[key] is JsonValue value ? value.GetValue<long>() : 0;

        static int Int(JsonNode node, string key) => node?[key] is JsonValue value ? value.GetValue<int>() : 0;

        static bool Bool(JsonNode node, string key) => node?[key] is JsonValue value && value.GetValue<bool>();

        static decimal Money(decimal amount) => Math.Round(amount, 2, MidpointRounding.AwayFromZero);

        static string Dollars(decimal amount) => "$" + amount.ToString("0.00", Inv);

        static DateTime Now
        {
            get
            {
                var now = DateTime.Now;
                return new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
            }
        }

        static TimeSpan Clock(string hhmm)
        {
            var parts = hhmm.Split(':');
            return new TimeSpan(int.Parse(parts[0], Inv), int.Parse(parts[1], Inv), 0);
        }

        static string CalendarType(string mode)
        {
            switch (mode)
            {
                case "delivery":
                case "dispatch":
                    return "Delivery";
                case "curbside": return "CurbsidePickup";
                case "drivethru": return "DriveThru";
                case "dinein": return "DineIn";
                default: return "Business";
            }
        }

        static bool IsOpen(Vendor vendor, string mode, DateTime time)
        {
            var hours = vendor.Calendars.FirstOrDefault(c => c.Type == CalendarType(mode))
                ?? vendor.Calendars.First(c => c.Type == "Business");
            return time.TimeOfDay >= Clock(hours.Open) && time.TimeOfDay < Clock(hours.Close);
        }

        static double Miles(double lat1, double long1, double lat2, double long2)
        {
            const double earthRadiusMiles = 3958.8;
            double Rad(double degrees) => degrees * Math.PI / 180;
            var dLat = Rad(lat2 - lat1);
            var dLong = Rad(long2 - long1);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Sin(dLong / 2) * Math.Sin(dLong / 2);
            return earthRadiusMiles * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        static bool Applies(string scope, string mode, bool cash)
        {
            switch (scope)
            {
                case "AllOrders": return true;
                case "DeliveryOrdersOnly": return mode == "delivery" || mode == "dispatch";
                case "CashOrdersOnly": return cash;
                case "CurbsidePickupOrdersOnly": return mode == "curbside";
                case "DriveThruOnly": return mode == "drivethru";
                case "DineInOrdersOnly": return mode == "dinein";
                default: return false;
            }
        }

        static void CheckCustomFields(IEnumerable<CustomField> fields, string mode, bool cash)
        {
            var missing = fields.FirstOrDefault(f => f.IsRequired && Applies(f.Scope, mode, cash) && string.IsNullOrWhiteSpace(f.Value));
            if (missing != null)
                throw Fail(MessageForUser, $"{missing.Label} is required.");
        }

        static string TimeModeName(string mode) => mode == "advance" ? "Advance" : mode == "manualfire" ? "ManualFire" : "ASAP";

        static string CardType(string number)
        {
            switch (number[0])
            {
                case '3': return "Amex";
                case '4': return "Visa";
                case '5': return "Mastercard";
                case '6': return "Discover";
                default: return "Card";
            }
        }

        static bool PassesLuhn(string number)
        {
            var sum = 0;
            for (var i = 0; i < number.Length; i++)
            {
                var digit = number[number.Length - 1 - i] - '0';
                if (i % 2 == 1)
                    digit = digit * 2 > 9 ? digit * 2 - 9 : digit * 2;
                sum += digit;
            }
            return sum % 10 == 0;
        }

        long NextId() => ++_nextId;

        Vendor Vendor(long id) => _seed.Restaurants.FirstOrDefault(v => v.Id == id) ?? throw NotFound("Restaurant " + id);

        User TokenUser(string token) =>
            _seed.Users.FirstOrDefault(u => token != null && u.Tokens.Contains(token))
            ?? throw Fail(InvalidAuthenticationToken, "Your session has expired. Please sign in again.");

        User EmailUser(string email) => _seed.Users.FirstOrDefault(u => string.Equals(u.EmailAddress, email, StringComparison.OrdinalIgnoreCase));

        Basket FindBasket(string id) => Baskets.TryGetValue(id, out var basket) ? basket : throw NotFound("Basket " + id);

        Basket OpenBasket(string id)
        {
            var basket = FindBasket(id);
            if (basket.Submitted)
                throw Fail(AlreadySubmitted, "This order has already been placed.");
            return basket;
        }

        Order FindOrder(string id)
        {
            var order = Orders.TryGetValue(id, out var found) ? found : throw NotFound("Order " + id);
            // An order becomes Completed only when it is read after its ready time, rather than
            // when the restaurant closes it out as it would with a live service.
            if (order.Status == InProgress && order.Deliveries.Count == 0 && order.ReadyTime <= DateTime.Now)
                order.Status = Completed;
            order.IsEditable = order.Status == InProgress || order.Status == PendingManualFire;
            return order;
        }

        static JsonObject RestaurantOut(Vendor vendor) => (JsonObject)vendor.Restaurant.DeepClone();

        static JsonObject ProductOut(JsonObject product)
        {
            var copy = (JsonObject)product.DeepClone();
            copy.Remove("optiongroups");
            copy.Remove("barcode");
            return copy;
        }

        static JsonObject GroupOut(JsonObject group, bool deep)
        {
            var copy = (JsonObject)group.DeepClone();
            if (!deep)
            {
                foreach (var option in copy["options"].AsArray().Cast<JsonObject>())
                    option.Remove("modifiers");
            }
            return copy;
        }

        static object UserOut(User user, string token) => new
        {
            authtoken = token,
            firstname = user.FirstName,
            lastname = user.LastName,
            emailaddress = user.EmailAddress
        };

        static readonly object Empty = new { };

        #endregion

        #region Restaurants, brand and menus

        public object Brand() => _seed.Brand.DeepClone();

        public object Restaurant(long id) => RestaurantOut(Vendor(id));

        public object RestaurantBySlug(string slug) =>
            RestaurantOut(_seed.Restaurants.FirstOrDefault(v => string.Equals((string)v.Restaurant["slug"], slug, StringComparison.OrdinalIgnoreCase))
                ?? throw NotFound("Restaurant " + slug));

        public object RestaurantsNear(string lat, string longitude, string address, string radius, string limit)
        {
            double originLat, originLong;
            if (lat != null && longitude != null)
            {
                originLat = double.Parse(lat, Inv);
                originLong = double.Parse(longitude, Inv);
            }
            else if (address != null)
            {
                // The address stands for the place of the restaurant it names best: by ZIP, then street, then city.
                var text = address.ToLowerInvariant();
                var best = _seed.Restaurants
                    .Select(v => new
                    {
                        Vendor = v,
                        Score = (text.Contains(((string)v.Restaurant["zip"]).ToLowerInvariant()) ? 4 : 0)
                            + (text.Contains(((string)v.Restaurant["streetaddress"]).ToLowerInvariant()) ? 2 : 0)
                            + (text.Contains(((string)v.Restaurant["city"]).ToLowerInvariant()) ? 1 : 0)
                    })
                    .Where(x => x.Score > 0)
                    .OrderByDescending(x => x.Score)
                    .FirstOrDefault();
                // No geocoding is done here: an address that names no seeded restaurant's ZIP,
                // street or city gives an empty list, where a live service would locate the
                // address itself.
                if (best == null)
                    return new { restaurants = new List<JsonObject>() };
                originLat = (double)best.Vendor.Restaurant["latitude"];
                originLong = (double)best.Vendor.Restaurant["longitude"];
            }
            else
            {
                throw Fail(InvalidRequestFormat, "lat and long, or address, are required.");
            }

            var radiusMiles = double.Parse(radius ?? throw Fail(InvalidRequestFormat, "radius is required."), Inv);
            var count = int.Parse(limit ?? throw Fail(InvalidRequestFormat, "limit is required."), Inv);
            var restaurants = _seed.Restaurants
                .Select(v => new { Vendor = v, Distance = Miles(originLat, originLong, (double)v.Restaurant["latitude"], (double)v.Restaurant["longitude"]) })
                .Where(x => x.Distance <= radiusMiles)
                .OrderBy(x => x.Distance)
                .Take(count)
                .Select(x =>
                {
                    var restaurant = RestaurantOut(x.Vendor);
                    restaurant["distance"] = Math.Round(x.Distance, 2);
                    return restaurant;
                })
                .ToList();
            return new { restaurants };
        }

        public object Calendars(long id, string from, string to)
        {
            var vendor = Vendor(id);
            var first = DateTime.ParseExact(from ?? "", "yyyyMMdd", Inv);
            var last = DateTime.ParseExact(to ?? "", "yyyyMMdd", Inv);
            // Every day in the range gets the same open and close times from each seeded calendar,
            // whereas a live restaurant's calendar can differ from day to day.
            var days = Enumerable.Range(0, (last - first).Days + 1).Select(n => first.AddDays(n)).ToList();
            var calendar = vendor.Calendars.Select(c => new
            {
                type = c.Type,
                label = c.Type,
                ranges = days.Select(day => new
                {
                    start = day + Clock(c.Open),
                    end = day + Clock(c.Close),
                    weekday = day.DayOfWeek.ToString().Substring(0, 3).ToLowerInvariant()
                }).ToList()
            }).ToList();
            return new { calendar };
        }

        public object CheckDeliveryCoverage(long id, JsonNode body)
        {
            var vendor = Vendor(id);
            var mode = Str(body, "deliverymode")?.ToLowerInvariant();
            string message = null;
            if ((mode != "delivery" && mode != "dispatch") || !vendor.SupportsMode(mode))
            {
                message = $"{vendor.Name} doesn't deliver.";
            }
            else if (!vendor.DeliveryZips.Contains(Str(body, "zipCode")?.Trim()))
            {
                message = "This address is outside the delivery area.";
            }
            else if (!string.IsNullOrEmpty(Str(body, "deliverytime")))
            {
                // The client sends the wanted time in UTC.
                var utc = DateTime.ParseExact(Str(body, "deliverytime"), "yyyyMMdd HH:mm", Inv);
                if (!IsOpen(vendor, mode, DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime()))
                    message = $"{vendor.Name} doesn't deliver at that time.";
            }
            return new { candeliver = message == null, message };
        }

        public object NotifyOrderingAvailable(long id, JsonNode body)
        {
            var vendor = Vendor(id);
            var email = Str(body, "emailAddress");
            if (string.IsNullOrWhiteSpace(email) || !email.Contains('@'))
                throw Fail(MessageForUser, "Please enter a valid email address.");
            OrderingAvailableRequests.Add(new JsonObject { ["vendorid"] = vendor.Id, ["emailaddress"] = email });
            return Empty;
        }

        public object Menu(long id)
        {
            var vendor = Vendor(id);
            var categories = vendor.Menu.Select(category =>
            {
                var copy = (JsonObject)category.DeepClone();
                copy["products"] = new JsonArray(category["products"].AsArray()
                    .Select(p => (JsonNode)ProductOut(_products[(long)p])).ToArray());
                return copy;
            }).ToList();
            return new { categories, imagepath = _seed.ImagePath };
        }

        public object Disclaimers(long id)
        {
            Vendor(id);
            return new { disclaimers = _seed.Disclaimers.DeepClone(), imagepath = _seed.ImagePath };
        }

        public object ProductOptionGroups(long productId, bool deep)
        {
            var product = _products.TryGetValue(productId, out var found) ? found : throw NotFound("Product " + productId);
            var optiongroups = product["optiongroups"].AsArray().Select(g => GroupOut((JsonObject)g, deep)).ToList();
            return new { optiongroups, imagepath = _seed.ImagePath };
        }

        public object NestedOptionGroups(long optionId)
        {
            var option = _options.TryGetValue(optionId, out var found) ? found : throw NotFound("Option " + optionId);
            var optiongroups = (option["modifiers"]?.AsArray() ?? new JsonArray()).Select(g => GroupOut((JsonObject)g, false)).ToList();
            return new { optiongroups, imagepath = _seed.ImagePath };
        }

        public object OptionGroup(long groupId) =>
            GroupOut(_groups.TryGetValue(groupId, out var group) ? group : throw NotFound("Option group " + groupId), false);

        #endregion

        #region Baskets

        Basket Priced(Basket basket)
        {
            var vendor = Vendor(basket.VendorId);
            basket.LeadTimeEstimateMinutes = vendor.LeadTimeMinutes;
            basket.EarliestReadyTime = Now.AddMinutes(vendor.LeadTimeMinutes);
            basket.VendorOnline = vendor.Flag("isavailable");
            basket.AllowsTip = vendor.Flag("supportstip");
            basket.IsUpsellEnabled = vendor.Upsell.Count > 0;
            basket.SubTotal = basket.Products.Sum(p => p.TotalCost);
            var coupon = basket.Coupon?.Offer;
            basket.CouponDiscount = coupon == null ? 0 : Math.Min(basket.SubTotal, Money(coupon.Amount + basket.SubTotal * coupon.Percent / 100));
            basket.Discount = Math.Min(basket.SubTotal - basket.CouponDiscount, basket.AppliedRewards.Sum(r => r["value"].GetValue<decimal>()));
            basket.CustomerHandoffCharge = basket.DeliveryMode == "delivery" || basket.DeliveryMode == "dispatch" ? vendor.Amount("deliveryfee") : 0;
            basket.SalesTax = Money((basket.SubTotal - basket.CouponDiscount - basket.Discount) * vendor.TaxRate);
            basket.Taxes = new List<TaxResult> { new TaxResult { Label = "Sales Tax", Tax = basket.SalesTax } };
            basket.SuggestedTipPercentage = basket.AllowsTip ? vendor.Amount("suggestedtippercentage") : 0;
            basket.SuggestedTipAmount = Money(basket.SubTotal * basket.SuggestedTipPercentage / 100);
            basket.Total = basket.SubTotal - basket.CouponDiscount - basket.Discount + basket.SalesTax + basket.CustomerHandoffCharge + basket.Tip;
            return basket;
        }

        Basket NewBasket(Vendor vendor, User user, string mode)
        {
            if (!vendor.Flag("supportsonlineordering") || !vendor.Flag("isavailable"))
                throw Fail(MessageForUser, $"{vendor.Name} isn't taking online orders right now.");
            var basket = new Basket
            {
                Id = Guid.NewGuid().ToString("N"),
                VendorId = vendor.Id,
                User = user,
                Mode = mode,
                DeliveryMode = HandoffModes.First(vendor.SupportsMode),
                CustomFields = vendor.CustomFields.Select(f => new CustomField
                {
                    Id = f.Id, Label = f.Label, IsRequired = f.IsRequired, ValidationRegex = f.ValidationRegex, Scope = f.Scope
                }).ToList()
            };
            Baskets[basket.Id] = basket;
            return basket;
        }

        class Pick
        {
            public long OptionId;
            public int Quantity;
            public List<ChoiceField> Fields;
        }

        // Builds a basket line from the menu, or says why the choice can't be ordered.
        string BuildLine(Vendor vendor, long productId, int quantity, List<Pick> picks, string instructions, string recipient, out BasketProduct line)
        {
            line = null;
            if (!_products.TryGetValue(productId, out var product) || !vendor.ProductIds.Contains(productId))
                return "This item isn't on the menu here.";
            var name = (string)product["name"];
            var maximum = product["maximumquantity"]?.GetValue<int>();
            if (quantity < 1)
                return $"Please choose how many {name} you'd like.";
            if (maximum != null && quantity > maximum)
                return $"You can order at most {maximum} {name} at a time.";
            if (!string.IsNullOrEmpty(instructions) && (!vendor.Flag("supportsspecialinstructions")
                || instructions.Length > (int)vendor.Restaurant["specialinstructionsmaxlength"]))
                return $"{vendor.Name} can't take these special instructions.";

            foreach (var pick in picks)
            {
                if (!_groupOfOption.TryGetValue(pick.OptionId, out var groupId) || _productOfGroup[groupId] != productId)
                    return $"An option you chose isn't available for {name}.";
                var parent = _parentOfGroup[groupId];
                if (parent != null && picks.All(p => p.OptionId != parent))
                    return $"An option you chose isn't available for {name}.";
                foreach (var field in (_options[pick.OptionId]["fields"]?.AsArray() ?? new JsonArray()).Cast<JsonObject>())
                {
                    var value = pick.Fields?.FirstOrDefault(f => f.FieldId == (long)field["id"])?.Value;
                    if ((bool)field["isrequired"] && string.IsNullOrWhiteSpace(value))
                        return $"{(string)field["label"]} is required.";
                    if (value != null && value.Length > (int)field["maxlength"])
                        return $"{(string)field["label"]} is too long.";
                }
            }

            var groupIds = product["optiongroups"].AsArray().Select(g => (long)g["id"])
                .Concat(picks.SelectMany(p => (_options[p.OptionId]["modifiers"]?.AsArray() ?? new JsonArray()).Select(g => (long)g["id"])));
            foreach (var groupId in groupIds)
            {
                var group = _groups[groupId];
                var chosen = picks.Where(p => _groupOfOption[p.OptionId] == groupId).ToList();
                var description = (string)group["description"];
                var minimum = Math.Max(group["mandatory"]?.GetValue<bool>() == true ? 1 : 0, group["minselects"]?.GetValue<int>() ?? 0);
                var maxSelects = group["maxselects"]?.GetValue<int>();
                if (chosen.Count < minimum)
                    return $"Please choose {description} for {name}.";
                if (maxSelects != null && chosen.Count > maxSelects)
                    return $"Please choose at most {maxSelects} {description} for {name}.";
                if (group["supportschoicequantities"]?.GetValue<bool>() == true)
                {
                    var total = chosen.Sum(p => p.Quantity);
                    if (total < (group["minaggregatequantity"]?.GetValue<int>() ?? 0)
                        || total > (group["maxaggregatequantity"]?.GetValue<int>() ?? int.MaxValue))
                        return $"Please choose a different number of {description} for {name}.";
                }
            }

            int Depth(long optionId)
            {
                var parent = _parentOfGroup[_groupOfOption[optionId]];
                return parent == null ? 0 : 1 + Depth(parent.Value);
            }

            // Choices are listed each followed by the ones under it, and numbered in that order.
            IEnumerable<Pick> Under(long? parent) =>
                picks.Where(p => _parentOfGroup[_groupOfOption[p.OptionId]] == parent).SelectMany(p => new[] { p }.Concat(Under(p.OptionId)));

            var choices = Under(null).Select((p, index) => new BasketChoice
            {
                Id = NextId(),
                OptionId = p.OptionId,
                Name = (string)_options[p.OptionId]["name"],
                Metric = index,
                Indent = Depth(p.OptionId),
                Cost = _options[p.OptionId]["cost"]?.GetValue<decimal>() ?? 0,
                Quantity = p.Quantity,
                CustomFields = p.Fields ?? new List<ChoiceField>()
            }).ToList();
            var baseCost = product["cost"].GetValue<decimal>();
            line = new BasketProduct
            {
                Id = NextId(),
                ProductId = productId,
                Name = name,
                Quantity = quantity,
                BaseCost = baseCost,
                TotalCost = (baseCost + choices.Sum(c => c.Cost * c.Quantity)) * quantity,
                SpecialInstructions = instructions,
                Choices = choices,
                Recipient = recipient
            };
            return null;
        }

        // Rebuilds lines from the current menu at a restaurant; names of lines that can't be had there go to skipped.
        List<BasketProduct> CopyLines(Vendor vendor, IEnumerable<BasketProduct> lines, List<string> skipped)
        {
            var copies = new List<BasketProduct>();
            foreach (var line in lines)
            {
                var picks = line.Choices.Select(c => new Pick { OptionId = c.OptionId, Quantity = c.Quantity, Fields = c.CustomFields }).ToList();
                if (BuildLine(vendor, line.ProductId, line.Quantity, picks, line.SpecialInstructions, line.Recipient, out var copy) == null)
                    copies.Add(copy);
                else
                    skipped.Add(line.Name);
            }
            return copies;
        }

        // Runs the checks an order must pass before it can be placed.
        void CheckReady(Basket basket, Vendor vendor)
        {
            Priced(basket);
            if (!vendor.Flag("isavailable"))
                throw Fail(MessageForUser, $"{vendor.Name} isn't taking online orders right now.");
            if (basket.Products.Count == 0)
                throw Fail(MessageForUser, "Your basket is empty.");
            if ((basket.DeliveryMode == "delivery" || basket.DeliveryMode == "dispatch") && basket.DeliveryAddress == null)
                throw Fail(MessageForUser, "Please add a delivery address.");
            if (basket.DeliveryMode == "delivery" && basket.SubTotal < vendor.Amount("minimumdeliveryorder"))
                throw Fail(MessageForUser, $"Delivery orders must be at least {Dollars(vendor.Amount("minimumdeliveryorder"))}.");
            if (basket.Coupon != null && basket.SubTotal < basket.Coupon.Offer.MinimumSubtotal)
                throw Fail(InvalidCoupon, $"This coupon needs an order of at least {Dollars(basket.Coupon.Offer.MinimumSubtotal)}.");
            if (basket.TimeMode == "advance")
            {
                if (basket.TimeWanted < basket.EarliestReadyTime)
                    throw Fail(InvalidAdvanceTime, "The time you chose has passed. Please choose a later time.");
                if (!IsOpen(vendor, basket.DeliveryMode, basket.TimeWanted.Value))
                    throw Fail(InvalidAdvanceTime, $"{vendor.Name} isn't open for {basket.DeliveryMode} at the time you chose.");
            }
            else if (basket.TimeMode == "asap" && !IsOpen(vendor, basket.DeliveryMode, basket.EarliestReadyTime))
            {
                throw Fail(MessageForUser, $"{vendor.Name} is closed for {basket.DeliveryMode} right now. Please schedule your order for later.");
            }
        }

        public object CreateBasket(JsonNode body)
        {
            var vendor = Vendor(Long(body, "restaurantid"));
            var user = string.IsNullOrEmpty(Str(body, "authtoken")) ? null : TokenUser(Str(body, "authtoken"));
            var mode = Str(body, "ordermode") == "scanandpay" ? "ScanAndPay"
                : Str(body, "ordermode") == "orderahead" ? "OrderAhead"
                : throw Fail(InvalidRequestFormat, "ordermode must be orderahead or scanandpay.");
            return Priced(NewBasket(vendor, user, mode));
        }

        public object CreateBasketFromFave(string token, JsonNode body)
        {
            var user = TokenUser(token);
            var fave = user.Faves.FirstOrDefault(f => f.Id == Long(body, "faveid")) ?? throw NotFound("Favorite");
            var vendor = Vendor(fave.VendorId);
            var basket = NewBasket(vendor, user, "OrderAhead");
            basket.Products = CopyLines(vendor, fave.Products, new List<string>());
            if (basket.Products.Count == 0)
                throw Fail(MessageForUser, "None of the items in this favorite are available now.");
            if (vendor.SupportsMode(fave.DeliveryMode) && fave.DeliveryMode != "delivery" && fave.DeliveryMode != "dispatch")
                basket.DeliveryMode = fave.DeliveryMode;
            return Priced(basket);
        }

        public object CreateBasketFromOrder(string token, string preserveTip, JsonNode body)
        {
            var user = TokenUser(token);
            var order = FindOrder(Str(body, "orderid") ?? "");
            return Priced(BasketFromOrder(order, user, preserveTip == "True"));
        }

        Basket BasketFromOrder(Order order, User user, bool keepTip)
        {
            var vendor = Vendor(order.VendorId);
            var basket = NewBasket(vendor, user, order.Mode);
            basket.Products = CopyLines(vendor, order.Lines, new List<string>());
            if (basket.Products.Count == 0)
                throw Fail(MessageForUser, "None of the items in this order are available now.");
            if (vendor.SupportsMode(order.DeliveryMode))
            {
                basket.DeliveryMode = order.DeliveryMode;
                basket.DeliveryAddress = order.DeliveryAddress;
                basket.ContactNumber = order.ContactNumber;
            }
            if (keepTip && vendor.Flag("supportstip"))
                basket.Tip = order.Tip;
            return basket;
        }

        public object GetBasket(string id) => Priced(FindBasket(id));

        public object ValidateBasket(string id, string checkUpsell)
        {
            var basket = OpenBasket(id);
            var vendor = Vendor(basket.VendorId);
            CheckReady(basket, vendor);
            var upsellgroups = checkUpsell == "true" && basket.IsUpsellEnabled && !basket.WasUpsold
                ? vendor.Upsell
                    .Select(g => new
                    {
                        title = g.Title,
                        items = g.Items.Where(p => basket.Products.All(l => l.ProductId != p)).Select(p => new
                        {
                            id = p,
                            name = (string)_products[p]["name"],
                            cost = Dollars(_products[p]["cost"].GetValue<decimal>()),
                            shortdescription = (string)_products[p]["description"],
                            minquantity = 1,
                            maxquantity = _products[p]["maximumquantity"]?.GetValue<int>()
                        }).ToList()
                    })
                    .Where(g => g.items.Count > 0)
                    .ToList<object>()
                : new List<object>();
            return new { basketid = basket.Id, tax = basket.SalesTax, subtotal = basket.SubTotal, upsellgroups };
        }

        public object ChangeProducts(string id, JsonNode body, bool update)
        {
            var basket = OpenBasket(id);
            var vendor = Vendor(basket.VendorId);
            var errors = new List<object>();
            var lines = new List<BasketProduct>();
            foreach (var item in body["products"].AsArray())
            {
                var productId = Long(item, "productId");
                var old = update ? basket.Products.FirstOrDefault(l => l.Id == productId) : null;
                var picks = (item["optionIdQuantityPairs"]?.AsArray() ?? new JsonArray()).Select(pair => new Pick
                {
                    OptionId = Long(pair, "optionId"),
                    Quantity = Int(pair, "optionQuantity"),
                    Fields = pair["customFields"]?.AsArray().Select(f => new ChoiceField { FieldId = Long(f, "fieldid"), Value = Str(f, "value") }).ToList()
                }).ToList();
                string error;
                BasketProduct line = null;
                if (update && old == null)
                    error = "This item is no longer in your basket.";
                else
                    error = BuildLine(vendor, update ? old.ProductId : productId, Int(item, "qty"), picks,
                        Str(item, "specialInstructions"), Str(item, "recipientName"), out line);
                if (error != null)
                {
                    errors.Add(new { productid = productId, message = error });
                    continue;
                }
                if (update)
                    line.Id = old.Id;
                lines.Add(line);
            }
            if (errors.Count == 0)
            {
                foreach (var line in lines)
                {
                    var index = basket.Products.FindIndex(l => l.Id == line.Id);
                    if (index >= 0)
                        basket.Products[index] = line;
                    else
                        basket.Products.Add(line);
                }
            }
            return new { basket = Priced(basket), errors };
        }

        public object RemoveProduct(string id, long lineId)
        {
            var basket = OpenBasket(id);
            if (basket.Products.RemoveAll(l => l.Id == lineId) == 0)
                throw Fail(MessageForUser, "This item is no longer in your basket.");
            return Priced(basket);
        }

        public object AddProductByReference(string id, JsonNode body)
        {
            var basket = OpenBasket(id);
            var vendor = Vendor(basket.VendorId);
            var reference = Str(body, "reference");
            var product = _products.Values.FirstOrDefault(p => reference != null && (string)p["barcode"] == reference)
                ?? throw Fail(MessageForUser, "We couldn't find a product for that code.");
            var picks = product["optiongroups"].AsArray()
                .SelectMany(g => g["options"].AsArray().Where(o => o["isdefault"]?.GetValue<bool>() == true))
                .Select(o => new Pick { OptionId = (long)o["id"], Quantity = 1 })
                .ToList();
            var error = BuildLine(vendor, (long)product["id"], 1, picks, null, null, out var line);
            if (error != null)
                throw Fail(MessageForUser, error);
            basket.Products.Add(line);
            return Priced(basket);
        }

        public object SetTimeWanted(string id, JsonNode body)
        {
            var basket = OpenBasket(id);
            var vendor = Vendor(basket.VendorId);
            if (Bool(body, "manualfire"))
            {
                if (!vendor.SupportsTimeMode("manualfire"))
                    throw Fail(MessageForUser, $"{vendor.Name} doesn't hold orders until you arrive.");
                basket.TimeMode = "manualfire";
                basket.TimeWanted = null;
                return Priced(basket);
            }
            if (!vendor.SupportsTimeMode("advance"))
                throw Fail(MessageForUser, $"{vendor.Name} doesn't take orders for later.");
            var wanted = new DateTime(Int(body, "year"), Int(body, "month"), Int(body, "day"), Int(body, "hour"), Int(body, "minute"), 0);
            Priced(basket);
            if (wanted < basket.EarliestReadyTime)
                throw Fail(InvalidAdvanceTime, "The time you chose has passed. Please choose a later time.");
            if (wanted.Date > DateTime.Today.AddDays((int)vendor.Restaurant["advanceorderdays"]))
                throw Fail(InvalidAdvanceTime, $"Orders can be placed at most {(int)vendor.Restaurant["advanceorderdays"]} days ahead.");
            if (!IsOpen(vendor, basket.DeliveryMode, wanted))
                throw Fail(InvalidAdvanceTime, $"{vendor.Name} isn't open for {basket.DeliveryMode} at the time you chose.");
            basket.TimeMode = "advance";
            basket.TimeWanted = wanted;
            return Priced(basket);
        }

        public object SetTimeWantedAsap(string id)
        {
            var basket = OpenBasket(id);
            basket.TimeMode = "asap";
            basket.TimeWanted = null;
            return Priced(basket);
        }

        public object SetTip(string id, JsonNode body)
        {
            var basket = OpenBasket(id);
            var tip = Dec(body, "tip");
            if (tip < 0)
                throw Fail(MessageForUser, "The tip can't be negative.");
            if (tip > 0 && !Vendor(basket.VendorId).Flag("supportstip"))
                throw Fail(MessageForUser, "This restaurant doesn't take tips.");
            basket.Tip = Money(tip);
            return Priced(basket);
        }

        public object ApplyCoupon(string id, JsonNode body)
        {
            var basket = OpenBasket(id);
            var vendor = Vendor(basket.VendorId);
            if (!vendor.Flag("supportscoupons"))
                throw Fail(InvalidCoupon, $"{vendor.Name} doesn't take coupons.");
            if (basket.AppliedRewards.Count > 0)
                throw Fail(InvalidCoupon, "Coupons can't be combined with rewards.");
            var code = Str(body, "coupon")?.Trim();
            var offer = _seed.Coupons.FirstOrDefault(c => string.Equals(c.Code, code, StringComparison.OrdinalIgnoreCase))
                ?? throw Fail(InvalidCoupon, "This coupon code isn't valid.");
            Priced(basket);
            if (basket.SubTotal < offer.MinimumSubtotal)
                throw Fail(InvalidCoupon, $"This coupon needs an order of at least {Dollars(offer.MinimumSubtotal)}.");
            basket.Coupon = new Coupon { CouponCode = offer.Code, Description = offer.Description, Offer = offer };
            return Priced(basket);
        }

        public object RemoveCoupon(string id)
        {
            var basket = OpenBasket(id);
            basket.Coupon = null;
            return Priced(basket);
        }

        public object SetDeliveryMode(string id, JsonNode body)
        {
            var basket = OpenBasket(id);
            var vendor = Vendor(basket.VendorId);
            var mode = Str(body, "deliverymode");
            if (mode != "pickup" && mode != "curbside" && mode != "drivethru" && mode != "dinein")
                throw Fail(InvalidRequestFormat, "deliverymode must be pickup, curbside, drivethru or dinein.");
            if (!vendor.SupportsMode(mode))
                throw Fail(MessageForUser, $"{vendor.Name} doesn't offer {mode}.");
            basket.DeliveryMode = mode;
            basket.DeliveryAddress = null;
            return Priced(basket);
        }

        public object SetAddress(string id, string mode, JsonNode body)
        {
            var basket = OpenBasket(id);
            var vendor = Vendor(basket.VendorId);
            if (!vendor.SupportsMode(mode))
                throw Fail(MessageForUser, $"{vendor.Name} doesn't offer {mode}.");
            var address = new DeliveryAddress
            {
                Id = Long(body, "addressId"),
                Building = Str(body, "buildingName"),
                StreetAddress = Str(body, "streetAddress"),
                City = Str(body, "city"),
                ZipCode = Str(body, "zipCode")?.Trim(),
                SpecialInstructions = Str(body, "specialInstructions"),
                PhoneNumber = Str(body, "phoneNumber")
            };
            if (string.IsNullOrWhiteSpace(address.StreetAddress) || string.IsNullOrWhiteSpace(address.City) || string.IsNullOrWhiteSpace(address.ZipCode))
                throw Fail(MessageForUser, "Please enter the street, city and ZIP code.");
            if (address.Id != 0 && basket.User?.DeliveryAddresses.Any(a => a.Id == address.Id) != true)
                throw Fail(MessageForUser, "This saved address was not found.");
            if (!vendor.DeliveryZips.Contains(address.ZipCode))
                throw Fail(MessageForUser, "This address is outside the delivery area.");
            basket.DeliveryMode = mode;
            basket.DeliveryAddress = address;
            basket.ContactNumber = address.PhoneNumber;
            return Priced(basket);
        }

        public object SetCustomField(string id, JsonNode body)
        {
            var basket = OpenBasket(id);
            var field = basket.CustomFields.FirstOrDefault(f => f.Id == Long(body, "id")) ?? throw NotFound("Custom field");
            var value = Str(body, "value");
            if (!string.IsNullOrEmpty(value) && field.ValidationRegex != null && !Regex.IsMatch(value, field.ValidationRegex))
                throw Fail(MessageForUser, $"{field.Label} isn't valid.");
            field.Value = value;
            return Priced(basket);
        }

        public object RemoveCustomField(string id, long fieldId)
        {
            var basket = OpenBasket(id);
            var field = basket.CustomFields.FirstOrDefault(f => f.Id == fieldId) ?? throw NotFound("Custom field");
            field.Value = null;
            return Priced(basket);
        }

        public object AddUpsells(string id, JsonNode body)
        {
            var basket = OpenBasket(id);
            var vendor = Vendor(basket.VendorId);
            foreach (var item in body["items"].AsArray())
            {
                var productId = Long(item, "id");
                if (!vendor.Upsell.Any(g => g.Items.Contains(productId)))
                    throw Fail(MessageForUser, "This item isn't offered here.");
                var error = BuildLine(vendor, productId, Int(item, "quantity"), new List<Pick>(), null, null, out var line);
                if (error != null)
                    throw Fail(MessageForUser, error);
                basket.Products.Add(line);
            }
            basket.WasUpsold = true;
            return Priced(basket);
        }

        public object Transfer(string id, JsonNode body)
        {
            var basket = OpenBasket(id);
            var target = Vendor(Long(body, "tovendorid"));
            if (!Vendor(basket.VendorId).Flag("supportsbaskettransfers"))
                throw Fail(MessageForUser, "This basket can't be moved to another restaurant.");
            var moved = NewBasket(target, basket.User, basket.Mode);
            var itemsnottransferred = new List<string>();
            moved.Products = CopyLines(target, basket.Products, itemsnottransferred);
            if (target.SupportsMode(basket.DeliveryMode) && basket.DeliveryMode != "delivery" && basket.DeliveryMode != "dispatch")
                moved.DeliveryMode = basket.DeliveryMode;
            if (target.Flag("supportstip"))
                moved.Tip = basket.Tip;
            return new { basket = Priced(moved), itemsnottransferred };
        }

        #endregion

        #region Loyalty

        long RewardId(Membership membership, RewardOffer reward) => membership.Id * 100 + _seed.Loyalty.Rewards.IndexOf(reward) + 1;

        JsonObject RewardOut(Membership membership, RewardOffer reward, Basket basket) => new JsonObject
        {
            ["membershipid"] = membership.Id,
            ["reference"] = reward.Reference,
            ["label"] = reward.Label,
            ["type"] = "discount",
            ["value"] = reward.Value,
            ["items"] = new JsonArray(),
            ["applied"] = basket?.AppliedRewards.Any(a => (string)a["reference"] == reward.Reference) ?? false,
            ["rewardid"] = RewardId(membership, reward),
            ["description"] = reward.Description,
            ["imageurl"] = null,
            ["validminutes"] = null,
            ["fineprint"] = reward.FinePrint,
            ["availableonline"] = true,
            ["availableoffline"] = false,
            ["quantityavailable"] = 1
        };

        List<JsonObject> Rewards(Membership membership, Basket basket) =>
            _seed.Loyalty.Rewards.Where(r => r.Points <= membership.Balance).Select(r => RewardOut(membership, r, basket)).ToList();

        object Schemes(User user, Basket basket) => new
        {
            schemes = _seed.Loyalty.Schemes.Select(s =>
            {
                var membership = _seed.Loyalty.Memberships.FirstOrDefault(m => m.SchemeId == s.Id && m.Owner == user.EmailAddress);
                return new
                {
                    id = s.Id,
                    name = s.Name,
                    label = s.Label,
                    membership = membership == null ? null : new
                    {
                        id = membership.Id,
                        description = s.Name,
                        membershipnumber = membership.MembershipNumber,
                        balance = new { quantity = membership.Balance, unit = "points", label = $"{membership.Balance.ToString("0", Inv)} points" },
                        rewards = Rewards(membership, basket)
                    }
                };
            }).ToList()
        };

        public object GetLoyaltySchemes(string id, string token)
        {
            var basket = FindBasket(id);
            var user = TokenUser(token);
            return Schemes(user, basket);
        }

        public object CreateLoyaltyMembership(string id, JsonNode body)
        {
            var basket = FindBasket(id);
            var user = TokenUser(Str(body, "authtoken"));
            var schemeId = Long(body, "schemeid");
            if (_seed.Loyalty.Schemes.All(s => s.Id != schemeId))
                throw NotFound("Loyalty scheme " + schemeId);
            if (_seed.Loyalty.Memberships.Any(m => m.SchemeId == schemeId && m.Owner == user.EmailAddress))
                throw Fail(MessageForUser, "Your account is already linked to a rewards membership.");
            var membership = _seed.Loyalty.Memberships.FirstOrDefault(m =>
                    m.SchemeId == schemeId && m.Owner == null && m.MembershipNumber == Str(body, "membershipnumber")?.Trim())
                ?? throw Fail(MessageForUser, "We couldn't find a rewards account with that number.");
            membership.Owner = user.EmailAddress;
            return Schemes(user, basket);
        }

        Membership UserMembership(User user, long membershipId) =>
            _seed.Loyalty.Memberships.FirstOrDefault(m => m.Id == membershipId && user != null && m.Owner == user.EmailAddress)
            ?? throw Fail(InvalidReward, "This rewards membership isn't linked to your account.");

        public object GetQualifyingRewards(string id, string token, string membershipId)
        {
            var basket = FindBasket(id);
            var membership = UserMembership(TokenUser(token), long.Parse(membershipId ?? "0", Inv));
            return new { rewards = Rewards(membership, basket) };
        }

        public object ApplyRewards(string id, JsonNode body)
        {
            var basket = OpenBasket(id);
            var membership = UserMembership(basket.User, Long(body, "membershipId"));
            if (basket.Coupon != null)
                throw Fail(InvalidReward, "Rewards can't be combined with a coupon.");
            foreach (var reference in body["references"].AsArray().Select(r => (string)r))
            {
                if (basket.AppliedRewards.Any(a => (string)a["reference"] == reference))
                    continue;
                var reward = _seed.Loyalty.Rewards.FirstOrDefault(r => r.Reference == reference);
                if (reward == null || basket.RewardPoints + reward.Points > membership.Balance)
                    throw Fail(InvalidReward, "This reward isn't available.");
                var applied = RewardOut(membership, reward, null);
                applied["applied"] = true;
                basket.AppliedRewards.Add(applied);
                basket.RewardPoints += reward.Points;
            }
            return Priced(basket);
        }

        public object UnApplyReward(string id, long rewardId)
        {
            var basket = OpenBasket(id);
            foreach (var applied in basket.AppliedRewards.Where(a => (long)a["rewardid"] == rewardId).ToList())
            {
                basket.AppliedRewards.Remove(applied);
                basket.RewardPoints -= _seed.Loyalty.Rewards.First(r => r.Reference == (string)applied["reference"]).Points;
            }
            return Priced(basket);
        }

        #endregion

        #region Billing

        JsonObject SchemeDefinition(Vendor vendor, long schemeId) =>
            vendor.BillingSchemes.Contains(schemeId)
                ? _seed.BillingSchemes.First(s => (long)s["id"] == schemeId)
                : throw NotFound("Billing scheme " + schemeId);

        GiftCard FindGiftCard(string number) => _seed.GiftCards.FirstOrDefault(c => number != null && c.Number == number.Trim());

        object AccountOut(SavedAccount account)
        {
            var card = account.CardNumber == null ? null : FindGiftCard(account.CardNumber);
            return new
            {
                accountid = account.AccountId,
                accounttype = account.AccountType,
                cardtype = account.CardType,
                cardsuffix = account.CardSuffix,
                description = account.Description,
                expiration = account.Expiration,
                balance = card == null ? null : new { balance = card.Balance, success = true, message = (string)null }
            };
        }

        object SchemeOut(JsonObject scheme, User user) => new
        {
            id = (long)scheme["id"],
            name = (string)scheme["name"],
            type = (string)scheme["type"],
            fields = scheme["fields"].DeepClone(),
            cancheckbalance = (bool)scheme["cancheckbalance"],
            accounts = (user?.BillingAccounts ?? new List<SavedAccount>()).Where(a => a.SchemeId == (long)scheme["id"]).Select(AccountOut).ToList()
        };

        public object BillingSchemes(string id)
        {
            var basket = FindBasket(id);
            var vendor = Vendor(basket.VendorId);
            return new { billingschemes = vendor.BillingSchemes.Select(s => SchemeOut(SchemeDefinition(vendor, s), basket.User)).ToList() };
        }

        public object BillingScheme(string id, long schemeId)
        {
            var basket = FindBasket(id);
            return SchemeOut(SchemeDefinition(Vendor(basket.VendorId), schemeId), basket.User);
        }

        public object CardBalance(string id, long schemeId, JsonNode body)
        {
            var basket = FindBasket(id);
            if ((string)SchemeDefinition(Vendor(basket.VendorId), schemeId)["type"] != "GiftCard")
                throw Fail(InvalidRequestFormat, "This billing scheme has no balance.");
            var card = FindGiftCard(Str(body, "cardnumber"));
            if (card == null || card.Pin != (Str(body, "pin") ?? "") && card.Pin != "")
                return new { balance = 0m, success = false, message = "We couldn't find a gift card with that number and PIN." };
            return new { balance = card.Balance, success = true, message = (string)null };
        }

        public object BinValidation(long schemeId, JsonNode body)
        {
            var scheme = _seed.BillingSchemes.FirstOrDefault(s => (long)s["id"] == schemeId) ?? throw NotFound("Billing scheme " + schemeId);
            var card = FindGiftCard(Str(body, "cardNumber"));
            var ispinrequired = card != null ? card.Pin != "" : scheme["fields"].AsArray().Any(f => (string)f["name"] == "pin");
            return new { ispinrequired };
        }

        #endregion

        #region Orders

        public object SubmitOrder(string id, JsonNode body)
        {
            var basket = OpenBasket(id);
            var vendor = Vendor(basket.VendorId);
            CheckReady(basket, vendor);

            User user = null;
            if (Str(body, "usertype") == "user")
            {
                user = TokenUser(Str(body, "authtoken"));
            }
            else if (Str(body, "usertype") == "guest")
            {
                if (!vendor.Flag("supportsguestordering"))
                    throw Fail(MessageForUser, $"Please sign in to order from {vendor.Name}.");
                if (string.IsNullOrWhiteSpace(Str(body, "firstname")) || string.IsNullOrWhiteSpace(Str(body, "lastname"))
                    || string.IsNullOrWhiteSpace(Str(body, "emailaddress")))
                    throw Fail(MessageForUser, "Please enter your name and email address.");
            }
            else
            {
                throw Fail(InvalidRequestFormat, "usertype must be user or guest.");
            }
            var contactNumber = Str(body, "contactnumber") ?? basket.ContactNumber ?? user?.ContactNumber;
            if (vendor.Flag("requiresphonenumber") && string.IsNullOrWhiteSpace(contactNumber))
                throw Fail(MessageForUser, "Please enter a phone number.");

            var payments = body["billingaccounts"]?.AsArray() ?? new JsonArray();
            if (payments.Count > 1 && !vendor.Flag("supportssplitpayments"))
                throw Fail(MessageForUser, $"{vendor.Name} doesn't take split payments.");
            var paid = payments.Sum(p => Dec(p, "amount"));
            if (paid != basket.Total || payments.Sum(p => Dec(p, "tipportion")) != basket.Tip)
                throw Fail(MessageForUser, $"The payments ({Dollars(paid)}) don't match the order total ({Dollars(basket.Total)}).");
            var cash = payments.Any(p => Str(p, "billingmethod") == "cash");
            if (basket.TimeMode != "manualfire")
                CheckCustomFields(basket.CustomFields, basket.DeliveryMode, cash);

            // Every payment is checked before any is charged.
            var charges = new List<Action>();
            foreach (var payment in payments)
                charges.Add(Authorize(vendor, user, payment));
            foreach (var charge in charges)
                charge();

            var order = new Order
            {
                Id = Guid.NewGuid().ToString(),
                OloId = (++_nextOrderNumber).ToString(Inv),
                OrderReference = Str(body, "orderref"),
                ApiReference = basket.Id,
                Status = basket.TimeMode == "manualfire" ? PendingManualFire : InProgress,
                ArrivalStatus = basket.DeliveryMode == "curbside" && basket.TimeMode != "manualfire" ? "Order Placed" : null,
                SubTotal = basket.SubTotal,
                Total = basket.Total,
                CustomerHandoffCharge = basket.CustomerHandoffCharge,
                Taxes = basket.Taxes,
                TimePlaced = Now,
                ReadyTime = basket.TimeMode == "manualfire" ? null : basket.TimeWanted ?? basket.EarliestReadyTime,
                TimeMode = TimeModeName(basket.TimeMode),
                VendorName = vendor.Name,
                VendorId = vendor.Id,
                DeliveryMode = basket.DeliveryMode,
                Mode = basket.Mode,
                DeliveryAddress = basket.DeliveryAddress,
                CustomFields = basket.CustomFields,
                Lines = basket.Products,
                User = user,
                GuestFirstName = Str(body, "firstname"),
                GuestLastName = Str(body, "lastname"),
                GuestEmail = Str(body, "emailaddress"),
                ContactNumber = contactNumber,
                Tip = basket.Tip,
                Payments = payments.Select(p => p.DeepClone()).ToList()
            };
            if (basket.DeliveryMode == "delivery" || basket.DeliveryMode == "dispatch")
                order.Deliveries.Add(new Delivery { Id = Guid.NewGuid().ToString("N"), Status = DeliverySteps[0], DeliveryService = vendor.DeliveryService });
            Orders[order.Id] = order;
            basket.Submitted = true;

            foreach (var applied in basket.AppliedRewards)
                _seed.Loyalty.Memberships.First(m => m.Id == (long)applied["membershipid"]).Balance
                    -= _seed.Loyalty.Rewards.First(r => r.Reference == (string)applied["reference"]).Points;
            if (basket.EditsOrderId != null && Orders.TryGetValue(basket.EditsOrderId, out var edited))
                CancelOrder(edited);
            if (user != null && basket.DeliveryAddress != null && basket.DeliveryAddress.Id == 0)
            {
                basket.DeliveryAddress.Id = NextId();
                user.DeliveryAddresses.Add(basket.DeliveryAddress);
            }
            return FindOrder(order.Id);
        }

        // Checks one payment and returns the charge to make once every payment has passed.
        Action Authorize(Vendor vendor, User user, JsonNode payment)
        {
            var amount = Dec(payment, "amount");
            var schemes = vendor.BillingSchemes.Select(s => _seed.BillingSchemes.First(d => (long)d["id"] == s)).ToList();
            var creditScheme = schemes.FirstOrDefault(s => (string)s["type"] == "CreditCard");
            switch (Str(payment, "billingmethod"))
            {
                case "cash":
                    if (schemes.All(s => (string)s["type"] != "PayInStore"))
                        throw Fail(MessageForUser, $"{vendor.Name} doesn't take payment in store.");
                    return () => { };

                case "creditcard":
                {
                    var number = Str(payment, "cardnumber")?.Replace(" ", "") ?? "";
                    if (creditScheme == null)
                        throw Fail(MessageForUser, $"{vendor.Name} doesn't take cards online.");
                    // Nothing is sent to a card processor here: a card passes on digit count, Luhn
                    // check digit, expiry, CVV shape and a non-blank ZIP alone, while a live
                    // service has the card authorized.
                    if (!Regex.IsMatch(number, "^[0-9]{13,19}$") || !PassesLuhn(number))
                        throw Fail(AuthDeclined, "Your card was declined. Please check the card number.");
                    var year = Int(payment, "expiryyear");
                    var month = Int(payment, "expirymonth");
                    if (month < 1 || month > 12 || new DateTime(year, month, 1).AddMonths(1) <= DateTime.Today)
                        throw Fail(PaymentAccountExpired, "This card has expired.");
                    if (!Regex.IsMatch(Str(payment, "cvv") ?? "", "^[0-9]{3,4}$"))
                        throw Fail(InvalidCvv, "The card's security code isn't valid.");
                    if (string.IsNullOrWhiteSpace(Str(payment, "zip")))
                        throw Fail(InvalidAvs, "Please enter the card's billing ZIP code.");
                    if (!Bool(payment, "saveonfile") || user == null)
                        return () => { };
                    return () => user.BillingAccounts.Add(new SavedAccount
                    {
                        AccountId = NextId(),
                        SchemeId = (long)creditScheme["id"],
                        AccountType = "creditcard",
                        CardType = CardType(number),
                        CardSuffix = number.Substring(number.Length - 4),
                        Description = $"{CardType(number)} x{number.Substring(number.Length - 4)}",
                        Expiration = $"{month:00}/{year}"
                    });
                }

                case "storedvalue":
                {
                    var schemeId = Long(payment, "billingschemeid");
                    if (schemes.All(s => (long)s["id"] != schemeId || (string)s["type"] != "GiftCard"))
                        throw Fail(MessageForUser, $"{vendor.Name} doesn't take this gift card.");
                    var fields = payment["billingfields"]?.AsArray() ?? new JsonArray();
                    var card = FindGiftCard(Str(fields.FirstOrDefault(f => Str(f, "name") == "number"), "value"));
                    var pin = Str(fields.FirstOrDefault(f => Str(f, "name") == "pin"), "value") ?? "";
                    if (card == null || (card.Pin != "" && card.Pin != pin))
                        throw Fail(AuthDeclined, "The gift card number or PIN isn't valid.");
                    if (card.Balance < amount)
                        throw Fail(PaymentInsufficientBalance, "The gift card's balance is too low for this amount.");
                    var save = Bool(payment, "saveonfile") && user != null && user.BillingAccounts.All(a => a.CardNumber != card.Number);
                    return () =>
                    {
                        card.Balance -= amount;
                        if (save)
                            user.BillingAccounts.Add(new SavedAccount
                            {
                                AccountId = NextId(),
                                SchemeId = schemeId,
                                AccountType = "giftcard",
                                CardType = "Gift Card",
                                CardSuffix = card.Number.Substring(card.Number.Length - 4),
                                Description = $"Gift Card x{card.Number.Substring(card.Number.Length - 4)}",
                                CardNumber = card.Number
                            });
                    };
                }

                case "billingaccount":
                {
                    var account = user?.BillingAccounts.FirstOrDefault(a => a.AccountId == Long(payment, "billingaccountid"))
                        ?? throw Fail(AuthDeclined, "This saved payment method isn't available.");
                    if (!vendor.BillingSchemes.Contains(account.SchemeId))
                        throw Fail(MessageForUser, $"{vendor.Name} doesn't take this payment method.");
                    var card = account.CardNumber == null ? null : FindGiftCard(account.CardNumber);
                    if (card != null && card.Balance < amount)
                        throw Fail(PaymentInsufficientBalance, "The gift card's balance is too low for this amount.");
                    return () =>
                    {
                        if (card != null)
                            card.Balance -= amount;
                    };
                }

                default:
                    throw Fail(MessageForUser, $"{vendor.Name} doesn't take this payment method.");
            }
        }

        void CancelOrder(Order order)
        {
            order.Status = Canceled;
            order.IsEditable = false;
            foreach (var delivery in order.Deliveries)
                delivery.Status = "Canceled";
        }

        public object GetOrder(string id) => FindOrder(id);

        public object DeliveryStatus(string id, string token)
        {
            var order = FindOrder(id);
            if (!string.IsNullOrEmpty(token))
                TokenUser(token);
            var vendor = Vendor(order.VendorId);
            // Each poll reports where a delivery is and then moves it on one step.
            var deliveries = order.Deliveries.Select(d => new Delivery
            {
                Id = d.Id, Status = d.Status, DriverName = d.DriverName, DriverPhoneNumber = d.DriverPhoneNumber, DeliveryService = d.DeliveryService
            }).ToList();
            foreach (var delivery in order.Deliveries.Where(d => d.Status != "Canceled" && d.Step < DeliverySteps.Length - 1))
            {
                delivery.Step++;
                delivery.Status = DeliverySteps[delivery.Step];
                delivery.DriverName = vendor.DriverName;
                delivery.DriverPhoneNumber = vendor.DriverPhoneNumber;
            }
            if (order.Status == InProgress && deliveries.Count > 0 && deliveries.All(d => d.Status == "Delivered"))
                order.Status = Completed;
            return new { deliveries };
        }

        public object CancelOrder(string id)
        {
            var order = FindOrder(id);
            if (!order.IsEditable)
                throw Fail(MessageForUser, "This order can no longer be cancelled.");
            CancelOrder(order);
            return FindOrder(id);
        }

        public object EditOrder(string id)
        {
            var order = FindOrder(id);
            if (!order.IsEditable)
                throw Fail(MessageForUser, "This order can no longer be changed.");
            var basket = BasketFromOrder(order, order.User, true);
            basket.EditsOrderId = order.Id;
            if (order.Status == PendingManualFire)
            {
                basket.TimeMode = "manualfire";
            }
            else if (order.TimeMode == "Advance" && order.ReadyTime > DateTime.Now)
            {
                basket.TimeMode = "advance";
                basket.TimeWanted = order.ReadyTime;
            }
            foreach (var field in basket.CustomFields)
                field.Value = order.CustomFields.FirstOrDefault(f => f.Id == field.Id)?.Value;
            return Priced(basket);
        }

        public object ConvertGuestToUser(string id, JsonNode body)
        {
            var order = FindOrder(id);
            if (order.User != null)
                throw Fail(MessageForUser, "This order already belongs to an account.");
            var user = AddUser(order.GuestFirstName, order.GuestLastName, order.GuestEmail, Str(body, "password"), order.ContactNumber);
            order.User = user;
            return UserOut(user, NewToken(user));
        }

        public object NotifyArrival(string id)
        {
            var order = FindOrder(id);
            if (order.DeliveryMode != "curbside")
                throw Fail(MessageForUser, "Only curbside orders can check in.");
            if (order.Status != InProgress)
                throw Fail(MessageForUser, "This order can't check in now.");
            order.ArrivalStatus = "Arrived";
            return order;
        }

        public object ManualFire(string id, JsonNode body)
        {
            var order = FindOrder(id);
            var vendor = Vendor(order.VendorId);
            if (order.Status == Canceled)
                return new { success = false, message = "Cancelled", order };
            if (order.Status != PendingManualFire)
                return new { success = false, message = "AlreadyFired", order };
            var mode = Str(body, "deliverymode");
            if (mode != null)
            {
                if (mode == "delivery" || mode == "dispatch" || !vendor.SupportsMode(mode))
                    throw Fail(MessageForUser, $"{vendor.Name} doesn't offer {mode}.");
                order.DeliveryMode = mode;
            }
            foreach (var item in body?["customfields"]?.AsArray() ?? new JsonArray())
            {
                var field = order.CustomFields.FirstOrDefault(f => f.Id == Long(item, "id")) ?? throw NotFound("Custom field");
                var value = Str(item, "value");
                if (!string.IsNullOrEmpty(value) && field.ValidationRegex != null && !Regex.IsMatch(value, field.ValidationRegex))
                    throw Fail(MessageForUser, $"{field.Label} isn't valid.");
                field.Value = value;
            }
            CheckCustomFields(order.CustomFields, order.DeliveryMode, order.Payments.Any(p => Str(p, "billingmethod") == "cash"));
            if (!IsOpen(vendor, order.DeliveryMode, Now))
                throw Fail(MessageForUser, $"{vendor.Name} is closed for {order.DeliveryMode} right now.");
            order.Status = InProgress;
            order.ReadyTime = Now.AddMinutes(vendor.LeadTimeMinutes);
            order.ArrivalStatus = order.DeliveryMode == "curbside" ? "Order Placed" : null;
            return new { success = true, message = "Fired", order = FindOrder(id) };
        }

        #endregion

        #region Users

        string NewToken(User user)
        {
            var token = Guid.NewGuid().ToString("N");
            user.Tokens.Add(token);
            return token;
        }

        User AddUser(string firstName, string lastName, string email, string password, string contactNumber)
        {
            if (string.IsNullOrWhiteSpace(firstName) || string.IsNullOrWhiteSpace(lastName))
                throw Fail(MessageForUser, "Please enter your first and last name.");
            if (string.IsNullOrWhiteSpace(email) || !email.Contains('@'))
                throw Fail(MessageForUser, "Please enter a valid email address.");
            if (EmailUser(email) != null)
                throw Fail(MessageForUser, "An account with this email address already exists.");
            if (password == null || password.Length < 8)
                throw Fail(MessageForUser, "Your password must be at least 8 characters long.");
            var user = new User
            {
                FirstName = firstName,
                LastName = lastName,
                EmailAddress = email,
                Password = password,
                ContactNumber = contactNumber,
                ContactDetails = contactNumber
            };
            _seed.Users.Add(user);
            return user;
        }

        public object Authenticate(JsonNode body)
        {
            var user = EmailUser(Str(body, "email"));
            if (user == null || user.Password != Str(body, "password"))
                throw Fail(MessageForUser, "The email address or password is incorrect.");
            var token = NewToken(user);
            var basketId = Str(body, "basketId");
            if (!string.IsNullOrWhiteSpace(basketId) && Baskets.TryGetValue(basketId, out var basket) && !basket.Submitted)
                basket.User = user;
            return new { token, user = UserOut(user, token) };
        }

        public object CreateUser(JsonNode body)
        {
            var user = AddUser(Str(body, "firstName"), Str(body, "lastName"), Str(body, "email"), Str(body, "password"), Str(body, "contactnumber"));
            return UserOut(user, NewToken(user));
        }

        public object ForgotPassword(JsonNode body)
        {
            var email = Str(body, "emailAddress");
            if (string.IsNullOrWhiteSpace(email))
                throw Fail(MessageForUser, "Please enter your email address.");
            // The address is only recorded, whether or not an account uses it, and no reset mail
            // goes out, while a live service emails a reset link.
            PasswordResetRequests.Add(email);
            return Empty;
        }

        public object GetUser(string token) => UserOut(TokenUser(token), token);

        public object UpdateUser(string token, JsonNode body)
        {
            var user = TokenUser(token);
            var email = Str(body, "email");
            if (string.IsNullOrWhiteSpace(Str(body, "firstName")) || string.IsNullOrWhiteSpace(Str(body, "lastName")))
                throw Fail(MessageForUser, "Please enter your first and last name.");
            if (string.IsNullOrWhiteSpace(email) || !email.Contains('@'))
                throw Fail(MessageForUser, "Please enter a valid email address.");
            var other = EmailUser(email);
            if (other != null && other != user)
                throw Fail(MessageForUser, "An account with this email address already exists.");
            if (user.EmailAddress != email)
            {
                foreach (var membership in _seed.Loyalty.Memberships.Where(m => m.Owner == user.EmailAddress))
                    membership.Owner = email;
            }
            user.FirstName = Str(body, "firstName");
            user.LastName = Str(body, "lastName");
            user.EmailAddress = email;
            return UserOut(user, token);
        }

        public object SignOut(string token)
        {
            TokenUser(token).Tokens.Remove(token);
            return Empty;
        }

        public object ChangePassword(string token, JsonNode body)
        {
            var user = TokenUser(token);
            if (user.Password != Str(body, "currentPassword"))
                throw Fail(MessageForUser, "Your current password is incorrect.");
            var password = Str(body, "newPassword");
            if (password == null || password.Length < 8)
                throw Fail(MessageForUser, "Your password must be at least 8 characters long.");
            user.Password = password;
            return Empty;
        }

        public object RecentOrders(string token)
        {
            var user = TokenUser(token);
            var orders = Orders.Values.Where(o => o.User == user)
                .OrderByDescending(o => long.Parse(o.OloId, Inv))
                .Select(o => FindOrder(o.Id))
                .ToList();
            return new { orders };
        }

        public object GetContactOptions(string token) => TokenUser(token).ContactOptions;

        public object UpdateContactOptions(string token, JsonNode body)
        {
            var user = TokenUser(token);
            user.ContactOptions = new ContactOptions
            {
                OptIn = Bool(body, "optin"),
                FollowUps = Bool(body, "followups"),
                Upsell = Bool(body, "upsell"),
                EmailReceipts = Bool(body, "emailreceipts")
            };
            return user.ContactOptions;
        }

        public object GetContactDetails(string token) => new { contactdetails = TokenUser(token).ContactDetails };

        public object UpdateContactDetails(string token, JsonNode body)
        {
            var user = TokenUser(token);
            user.ContactDetails = Str(body, "contactdetails");
            return new { contactdetails = user.ContactDetails };
        }

        public object DeliveryAddresses(string token) => new { deliveryaddresses = TokenUser(token).DeliveryAddresses };

        public object DeleteDeliveryAddress(string token, long addressId)
        {
            if (TokenUser(token).DeliveryAddresses.RemoveAll(a => a.Id == addressId) == 0)
                throw NotFound("Delivery address " + addressId);
            return Empty;
        }

        public object Faves(string token)
        {
            var user = TokenUser(token);
            foreach (var fave in user.Faves)
            {
                var vendor = Vendor(fave.VendorId);
                fave.Disabled = !vendor.Flag("isavailable") || fave.Products.Any(p => !vendor.ProductIds.Contains(p.ProductId));
            }
            return new { faves = user.Faves };
        }

        public object CreateFave(string token, JsonNode body)
        {
            var user = TokenUser(token);
            var basket = FindBasket(Str(body, "basketId") ?? "");
            var name = Str(body, "faveDescription")?.Trim();
            if (string.IsNullOrEmpty(name))
                throw Fail(MessageForUser, "Please give your favorite a name.");
            if (user.Faves.Any(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw Fail(MessageForUser, "You already have a favorite with this name.");
            if (basket.Products.Count == 0)
                throw Fail(MessageForUser, "There is nothing to save in this order.");
            var vendor = Vendor(basket.VendorId);
            user.Faves.Insert(0, new Fave
            {
                Id = NextId(),
                Name = name,
                VendorName = vendor.Name,
                VendorId = vendor.Id,
                DeliveryMode = basket.DeliveryMode,
                Products = basket.Products.ToList()
            });
            return new { faves = user.Faves };
        }

        public object DeleteFave(string token, long faveId)
        {
            if (TokenUser(token).Faves.RemoveAll(f => f.Id == faveId) == 0)
                throw NotFound("Favorite " + faveId);
            return Empty;
        }

        public object FaveLocations(string token) => new { favelocations = TokenUser(token).FaveLocations };

        public object CreateFaveLocation(string token, long vendorId)
        {
            var user = TokenUser(token);
            var vendor = Vendor(vendorId);
            var location = user.FaveLocations.FirstOrDefault(f => f.VendorId == vendorId);
            if (location == null)
            {
                location = new FaveLocation { Id = NextId(), VendorId = vendor.Id, VendorName = vendor.Name };
                user.FaveLocations.Add(location);
            }
            return location;
        }

        public object DeleteFaveLocation(string token, long vendorId)
        {
            if (TokenUser(token).FaveLocations.RemoveAll(f => f.VendorId == vendorId) == 0)
                throw NotFound("Favorite location " + vendorId);
            return Empty;
        }

        public object DeleteBillingAccount(string token, long accountId)
        {
            if (TokenUser(token).BillingAccounts.RemoveAll(a => a.AccountId == accountId) == 0)
                throw NotFound("Billing account " + accountId);
            return Empty;
        }

        #endregion

        #region Feedback and metrics

        public object SubmitFeedback(JsonNode body)
        {
            if (!new[] { "food", "service", "app", "other" }.Contains(Str(body, "target"))
                || !new[] { "compliment", "issue", "question", "suggestion" }.Contains(Str(body, "category")))
                throw Fail(InvalidRequestFormat, "target and category are required.");
            if (string.IsNullOrWhiteSpace(Str(body, "feedback")))
                throw Fail(MessageForUser, "Please enter your feedback.");
            if (!string.IsNullOrEmpty(Str(body, "authtoken")))
                TokenUser(Str(body, "authtoken"));
            Feedback.Add(body.DeepClone());
            return Empty;
        }

        public object LogMetrics(JsonNode body)
        {
            if (body?["metrics"] is not JsonArray)
                throw Fail(InvalidRequestFormat, "metrics are required.");
            Metrics.Add(body.DeepClone());
            return Empty;
        }

        #endregion
    }
}
