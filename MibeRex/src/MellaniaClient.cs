/*
 * Exposes the ordering service's REST API as typed async calls for baskets and their products,
 * timing and delivery, billing, loyalty, menus, restaurants, users, favourites and orders. Each
 * call turns its arguments into a URL through createUrl, which appends the API key as the "key"
 * query parameter. It then hands that URL and an anonymous body to the injected IRestClient.
 * Results pass through Process, which for wrapper payloads selects the inner list or object, and
 * most menu, option and disclaimer results are also given image URLs from the payload's ImagePath.
 * The only state is the key, base URL and rest client, all set once by the constructor that
 * CreateJsonClient calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

using MibeRex.Entities;
using MibeRex.Exceptions;
using MibeRex.Extensions;
using MibeRex.Network;
using MibeRex.Policies;
using MibeRex.Responses.Payloads;

namespace MibeRex {
    /// <summary>
    /// Thin client over the service's REST endpoints. Almost every method builds a URL with
    /// createUrl, shapes an anonymous body whose member names become the JSON field names, and runs
    /// the request through MellaniaPolicy.Retry. Renaming a member of a body object changes the
    /// wire format.
    /// </summary>
    public class MellaniaClient : IMellaniaClient {
        /// <summary>
        /// Sent as the "key" query parameter on every URL createUrl builds, so it travels in the
        /// query string rather than in a header or body.
        /// </summary>
        private readonly string _apiKey;
        /// <summary>
        /// Performs the HTTP verbs and deserializes responses; every request here goes through it,
        /// and CreateJsonClient supplies a JsonRestClient.
        /// </summary>
        private readonly IRestClient _client;
        /// <summary>
        /// Ends with '/' after construction, which lets createUrl join it to a path stripped of
        /// leading slashes with exactly one separator.
        /// </summary>
        private readonly string _baseUrl;

        /// <summary>
        /// The order mode enum is sent by its lower-cased member name, so OrderAhead becomes
        /// "orderahead".
        /// </summary>
        public Task<Basket> CreateBasketAsync(
            long restaurantId, string authToken = null, OrderMode mode = OrderMode.OrderAhead) {
            var url = createUrl("/baskets/create");
            var data = new {
                restaurantid = restaurantId,
                authtoken = authToken,
                ordermode = mode.ToString().ToLowerInvariant()
            };
            // The request is created inside the lambda rather than before it, so each time
            // ExecuteAsync invokes the lambda a fresh POST is started with the same captured URL
            // and body.
            return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PostAsync<Basket>(url, data).Process());
        }

        /// <summary>
        /// Here authToken and preservetip go in the query string and only the fave id is in the
        /// body; bool.ToString yields "True" or "False" with a capital letter, unlike
        /// ValidateBasketAsync, which lower-cases its flags.
        /// </summary>
        public Task<Basket> CreateBasketFromFaveAsync(string authToken, long faveId, bool preserveTip = true) {
            var url = createUrl("/baskets/createfromfave",
                new Dictionary<string, string> {
                    {"authtoken", authToken},
                    {"preservetip", preserveTip.ToString()}
                });
            var data = new {
                faveid = faveId
            };
            return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PostAsync<Basket>(url, data).Process());
        }

        /// <summary>
        /// Mirrors CreateBasketFromFaveAsync with an order id in the body instead of a fave id;
        /// authToken and preservetip are handled the same way in the query string.
        /// </summary>
        public Task<Basket> CreateBasketFromOrderAsync(string orderId, string authToken, bool preserveTip = true) {
            var url = createUrl("/baskets/createfromorder",
                new Dictionary<string, string> {
                    {"authtoken", authToken},
                    {"preservetip", preserveTip.ToString()}
                });
            var data = new {
                orderid = orderId
            };
            return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PostAsync<Basket>(url, data).Process());
        }


        /// <summary>
        /// GET by basket id, with the id passed through EscapeUriString before it is placed in the
        /// path.
        /// </summary>
        public Task<Basket> GetBasketAsync(string basketId) {
            var url = createUrl($"/baskets/{Uri.EscapeUriString(basketId)}");
            return MellaniaPolicy.Retry.ExecuteAsync(() => _client.GetAsync<Basket>(url).Process());
        }

        #region Basket product

        /// <summary>
        /// Adds one product through the batch endpoint: the body's products array holds exactly one
        /// entry, whose options are built from optionQuantityPairs, and the response is read as a
        /// BasketProductBatch rather than a Basket.
        /// </summary>
        public Task<BasketProductBatch> AddProductBatchAsync(
            string basketId, long productId, int quantity,
            Dictionary<long, int> optionQuantityPairs = null, string specialInstructions = null,
            IDictionary<long, IList<BasketChoiceCustomField>> customFields = null, string recipientName = null) {
            var url = createUrl($"/baskets/{Uri.EscapeUriString(basketId)}/products/batch");

            // Replacing null with an empty dictionary lets the lookup in the projection below run
            // without a null check; a null customFields would otherwise throw as soon as an option
            // was projected.
            customFields = customFields ?? new Dictionary<long, IList<BasketChoiceCustomField>>();

            // Each option id and quantity becomes one entry, and custom fields are attached only
            // to options whose id is a key in customFields. Example: pairs {11: 2, 12: 1} with
            // fields only for 12 yield option 11 with customFields null and option 12 with its
            // list. The Select is lazy and runs only when something enumerates the body.
            var optionQuantityPairDatas =
                (optionQuantityPairs ?? new Dictionary<long, int>()).Select(m => new {
                    optionId = m.Key,
                    optionQuantity = m.Value,
                    customFields = !customFields.ContainsKey(m.Key) ? null : customFields[m.Key]
                });

            var data = new {
                products = new[] {
                    new {
                        // Member names here are the wire names, so qty and optionIdQuantityPairs
                        // must keep their spelling; productId and recipientName take their names
                        // from the parameters.
                        productId,
                        qty = quantity,
                        specialInstructions,
                        optionIdQuantityPairs = optionQuantityPairDatas,
                        recipientName
                    }
                }
            };
            return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PostAsync<BasketProductBatch>(url, data).Process());
        }

        /// <summary>
        /// Single-product add: options are flattened to one comma-separated string, so [3, 7]
        /// becomes "3,7" and null becomes "", and custom fields go through
        /// PrepareCustomFieldsRequestParameter instead of being attached per option as in the batch
        /// form.
        /// </summary>
        public Task<Basket> AddProductAsync(
            string basketId, long productId, int quantity, IList<long> options = null,
            string specialInstructions = null, IDictionary<long, IList<BasketChoiceCustomField>> customFields = null,
            string recipientName = null) {
            var url = createUrl($"/baskets/{Uri.EscapeUriString(basketId)}/products");
            var data = new {
                productId,
                quantity,
                options = string.Join(",", options ?? new List<long>()),
                specialInstructions,
                customFields = PrepareCustomFieldsRequestParameter(customFields),
                recipientName
            };
            return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PostAsync<Basket>(url, data).Process());
        }

        /// <summary>
        /// Adds a product by an external reference string, sent as the only body field, instead of
        /// by product and option ids.
        /// </summary>
        public Task<Basket> AddProductByExternalReferenceAsync(string basketId, string reference) {
            var url = createUrl($"/baskets/{Uri.EscapeUriString(basketId)}/products/byref");
            var data = new {
                reference
            };
            return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PostAsync<Basket>(url, data).Process());
        }

        /// <summary>
        /// Builds the same one-entry batch body as AddProductBatchAsync and sends it with PUT to
        /// the same batch URL, so the HTTP verb is what separates an update from an add.
        /// </summary>
        public Task<BasketProductBatch> UpdateProductBatchAsync(
            long basketProductId, string basketId, long productId, int quantity,
            Dictionary<long, int> optionQuantityPairs = null, string specialInstructions = null,
            IDictionary<long, IList<BasketChoiceCustomField>> customFields = null, string recipientName = null) {

            var url = createUrl($"/baskets/{Uri.EscapeUriString(basketId)}/products/batch");

            // Same null-to-empty step as in AddProductBatchAsync, so the per-option lookup below
            // never sees null.
            customFields = customFields ?? new Dictionary<long, IList<BasketChoiceCustomField>>();

            var optionQuantityPairDatas =
                (optionQuantityPairs ?? new Dictionary<long, int>()).Select(m => new {
                    optionId = m.Key,
                    optionQuantity = m.Value,
                    customFields = !customFields.ContainsKey(m.Key) ? null : customFields[m.Key]
                });

            var data = new {
                products = new[] {
                    new {
                        productId = basketProductId,
                        qty = quantity,
                        specialInstructions,
                        optionIdQuantityPairs = optionQuantityPairDatas,
                        recipientName
                    }
                }
            };
            return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PutAsync<BasketProductBatch>(url, data).Process());
        }

        /// <summary>
        /// Updates one basket product addressed by basketProductId in the path; the body matches
        /// AddProductAsync, including the comma-joined options and the reshaped custom fields. Here
        /// options and specialInstructions have no defaults, though a null options list still
        /// becomes "".
        /// </summary>
        public Task<Basket> UpdateProductAsync(
            long basketProductId, string basketId, long productId, int quantity, IList<long> options,
            string specialInstructions, IDictionary<long, IList<BasketChoiceCustomField>> customFields = null,
            string recipientName = null) {
            // The numeric id is turned to a string before EscapeUriString, which leaves its digits
            // unchanged.
            var url = createUrl($"/baskets/{Uri.EscapeUriString(basketId)}/products/{Uri.EscapeUriString(basketProductId.ToString())}");
            var data = new {
                productId,
                quantity,
                options = string.Join(",", options ?? new List<long>()),
                specialInstructions,
                customFields = PrepareCustomFieldsRequestParameter(customFields),
                recipientName
            };
            return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PutAsync<Basket>(url, data).Process());
        }

        /// <summary>
        /// DELETE on the same per-product URL UpdateProductAsync uses; the response is read as a
        /// Basket.
        /// </summary>
        public Task<Basket> RemoveProductAsync(long basketProductId, string basketId) {
            var url = createUrl($"/baskets/{Uri.EscapeUriString(basketId)}/products/{Uri.EscapeUriString(basketProductId.ToString())}");
            return MellaniaPolicy.Retry.ExecuteAsync(() => _client.DeleteAsync<Basket>(url).Process());
        }

        #endregion

        /// <summary>
        /// Sends the wanted time as separate calendar fields with asap false; seconds and smaller
        /// units are dropped and no time-zone conversion is made, so a value of 18:45:30 sends hour
        /// 18 and minute 45 whatever its DateTimeKind.
        /// </summary>
        public Task<Basket> SetWantedTimeAsync(string basketId, DateTime timeWanted) {
            var url = createUrl($"/baskets/{Uri.EscapeUriString(basketId)}/timewanted");
            var data = new {
                asap = false,
                year = timeWanted.Year,
                month = timeWanted.Month,
                day = timeWanted.Day,
                hour = timeWanted.Hour,
                minute = timeWanted.Minute
            };
            return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PutAsync<Basket>(url, data).Process());
        }

        /// <summary>
        /// Uses the same timewanted endpoint and verb as SetWantedTimeAsync, but the body carries
        /// only manualfire = true instead of date parts.
        /// </summary>
        public Task<Basket> SetWantedManualFireAsync(string basketId) {
			var url = createUrl($"/baskets/{Uri.EscapeUriString(basketId)}/timewanted");
			var data = new {
				manualfire = true
			};
			return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PutAsync<Basket>(url, data).Process());
		}


        /// <summary>
        /// ASAP is selected by deleting the wanted time rather than by a PUT with asap true; the
        /// endpoint is the one the other two wanted-time methods use.
        /// </summary>
        public Task<Basket> SetWantedAsapAsync(string basketId) {
            var url = createUrl($"/baskets/{Uri.EscapeUriString(basketId)}/timewanted");
            return MellaniaPolicy.Retry.ExecuteAsync(() => _client.DeleteAsync<Basket>(url).Process());
        }

        /// <summary>
        /// The tip goes as a decimal, so this method does no rounding or formatting of the amount.
        /// </summary>
        public Task<Basket> SetTipAsync(string basketId, decimal amount) {
            var url = createUrl($"/baskets/{Uri.EscapeUriString(basketId)}/tip");
            var data = new {
                tip = amount
            };
            return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PutAsync<Basket>(url, data).Process());
        }

        /// <summary>
        /// Coupon apply and remove share one URL and differ by verb: PUT with the code here, DELETE
        /// in RemoveCouponAsync.
        /// </summary>
        public Task<Basket> ApplyCouponAsync(string basketId, string couponCode) {
            var url = createUrl($"/baskets/{Uri.EscapeUriString(basketId)}/coupon");
            var data = new {
                coupon = couponCode
            };
            return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PutAsync<Basket>(url, data).Process());
        }

        public Task<Basket> RemoveCouponAsync(string basketId) {
            var url = createUrl($"/baskets/{Uri.EscapeUriString(basketId)}/coupon");
            return MellaniaPolicy.Retry.ExecuteAsync(() => _client.DeleteAsync<Basket>(url).Process());
        }

        /// <summary>
        /// Unpacks the address into separate fields and delegates to SetAddressAsync with the
        /// deliveryaddress segment; address.Id is not sent, which separates this from
        /// SetExistingDeliveryAddressAsync. A null address throws NullReferenceException here
        /// before any request.
        /// </summary>
        public Task<Basket> SetDeliveryAddressAsync(string basketId, DeliveryAddress address) {
            return
                SetAddressAsync(
                    "deliveryaddress",
                    basketId,
                    address.Building,
                    address.StreetAddress,
                    address.City,
                    address.ZipCode,
                    address.SpecialInstructions,
                    address.PhoneNumber);
        }

        /// <summary>
        /// Same as SetDeliveryAddressAsync except that the endpoint segment is dispatchaddress.
        /// </summary>
        public Task<Basket> SetDispatchAddressAsync(string basketId, DeliveryAddress address) {
            return
                SetAddressAsync(
                    "dispatchaddress",
                    basketId,
                    address.Building,
                    address.StreetAddress,
                    address.City,
                    address.ZipCode,
                    address.SpecialInstructions,
                    address.PhoneNumber);
        }

        /// <summary>
        /// Shared by the delivery and dispatch setters; endpoint is appended unescaped as the last
        /// path segment, and the building value goes out under the wire name buildingName.
        /// </summary>
        private Task<Basket> SetAddressAsync(
            string endpoint, string basketId, string building, string streetAddress, string city, string zipCode,
            string specialInstructions, string phoneNumber) {
            var url = createUrl($"/baskets/{Uri.EscapeUriString(basketId)}/{endpoint}");
            var data = new {
                buildingName = building,
                streetAddress,
                city,
                zipCode,
                specialInstructions,
                phoneNumber
            };
            return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PutAsync<Basket>(url, data).Process());
        }

        /// <summary>
        /// Like SetDeliveryAddressAsync, but address.Id also goes out as addressId through
        /// SetExistingAddressAsync.
        /// </summary>
        public Task<Basket> SetExistingDeliveryAddressAsync(string basketId, DeliveryAddress address) {
            return
                SetExistingAddressAsync(
                    "deliveryaddress",
                    basketId,
                    address.Id,
                    address.Building,
                    address.StreetAddress,
                    address.City,
                    address.ZipCode,
                    address.SpecialInstructions,
                    address.PhoneNumber);
        }

        /// <summary>
        /// Dispatch counterpart of SetExistingDeliveryAddressAsync, using the dispatchaddress
        /// segment.
        /// </summary>
        public Task<Basket> SetExistingDispatchAddressAsync(string basketId, DeliveryAddress address) {
            return
                SetExistingAddressAsync(
                    "dispatchaddress",
                    basketId,
                    address.Id,
                    address.Building,
                    address.StreetAddress,
                    address.City,
                    address.ZipCode,
                    address.SpecialInstructions,
                    address.PhoneNumber);
        }

        /// <summary>
        /// Body equals SetAddressAsync's plus addressId; both helpers PUT to the same URL, so the
        /// presence of addressId is the only difference on the wire.
        /// </summary>
        private Task<Basket> SetExistingAddressAsync(
            string endpoint, string basketId, long addressId, string building, string streetAddress, string city,
            string zipCode, string specialInstructions, string phoneNumber) {
            var url = createUrl($"/baskets/{Uri.EscapeUriString(basketId)}/{endpoint}");
            var data = new {
                addressId,
                buildingName = building,
                streetAddress,
                city,
                zipCode,
                specialInstructions,
                phoneNumber
            };
            return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PutAsync<Basket>(url, data).Process());
        }

        /// <summary>
        /// The four delivery-mode setters PUT to one deliverymode endpoint and differ only in the
        /// fixed string: "pickup", "curbside", "drivethru" or "dinein".
        /// </summary>
        public Task<Basket> SetPickupAsync(string basketId) {
            var url = createUrl($"/baskets/{Uri.EscapeUriString(basketId)}/deliverymode");
            var data = new {
                deliverymode = "pickup"
            };
            return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PutAsync<Basket>(url, data).Process());
        }

        public Task<Basket> SetCurbsideAsync(string basketId) {
            var url = createUrl($"/baskets/{Uri.EscapeUriString(basketId)}/deliverymode");
            var data = new {
                deliverymode = "curbside"
            };
            return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PutAsync<Basket>(url, data).Process());
        }

        public Task<Basket> SetDriveThruAsync(string basketId) {
		    var url = createUrl($"/baskets/{Uri.EscapeUriString(basketId)}/deliverymode");
		    var data = new {
		    	deliverymode = "drivethru"
		    };
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PutAsync<Basket>(url, data).Process());
        }
        
        public Task<Basket> SetDineInAsync(string basketId) {
		    var url = createUrl($"/baskets/{Uri.EscapeUriString(basketId)}/deliverymode");
		    var data = new {
		    	deliverymode = "dinein"
		    };
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PutAsync<Basket>(url, data).Process());
        }

        /// <summary>
        /// The URL is fixed now, while the POST starts only when the returned builder invokes the
        /// delegate with its payload; each invocation runs under MellaniaPolicy.Retry and yields an
        /// OrderStatus. This method itself sends nothing.
        /// </summary>
        public IOrderSubmissionBuilder BuildOrderSubmission(string basketId) {
            var url = createUrl($"/baskets/{Uri.EscapeUriString(basketId)}/submit/multiplepayments");
            return new OrderSubmissionBuilder(payload => MellaniaPolicy.Retry.ExecuteAsync(() => _client.PostAsync<OrderStatus>(url, payload).Process()));
        }


        /// <summary>
        /// EscapeDataString percent-encodes reserved characters such as '/' and '?', so the basket
        /// id stays a single path segment; the wrapper payload is reduced to its BillingSchemes.
        /// </summary>
        public Task<IEnumerable<BillingScheme>> GetBillingSchemesAsync(string basketId) {
            var url = createUrl($"/baskets/{Uri.EscapeDataString(basketId)}/billingschemes");
            return MellaniaPolicy.Retry.ExecuteAsync(() => _client
                .GetAsync<Responses.Payloads.BillingSchemesPayload>(url)
                .Process(payload => payload.BillingSchemes));
        }

        /// <summary>
        /// billingSchemeId is a long, so it goes into the path by interpolation with no escaping
        /// step.
        /// </summary>
        public Task<BillingScheme> GetBillingSchemeAsync(string basketId, long billingSchemeId) {
			var url = createUrl($"/baskets/{Uri.EscapeDataString(basketId)}/billingschemes/{billingSchemeId}");
			return MellaniaPolicy.Retry.ExecuteAsync(() => _client.GetAsync<BillingScheme>(url).Process());
		}
        
        /// <summary>
        /// A null pin is replaced by an empty string, so the pin field is sent even when no pin was
        /// given.
        /// </summary>
        public Task<BillingBalance> GetCardBalanceAsync(
            string basketId, long billingSchemeId, string cardNumber, string pin = null) {
            var data = new {
                cardnumber = cardNumber,
                pin = pin ?? string.Empty
            };
			var url = createUrl($"/baskets/{Uri.EscapeDataString(basketId)}/billingschemes/{billingSchemeId}/retrievebalance");
			return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PostAsync<BillingBalance>(url, data).Process());
        }
        
        /// <summary>
        /// Unlike the other billing calls this URL has no basket segment; only the card number is
        /// posted, under the billing scheme given in the path.
        /// </summary>
        public Task<BinValidation> CheckCardPinRequiredAsync(long billingSchemeId, string cardNumber) {
            var data = new {
                cardNumber
            };
            var url = createUrl($"/billingschemes/{billingSchemeId}/binvalidation");
            return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PostAsync<BinValidation>(url, data).Process());
        }

        /// <summary>
        /// Flags are lower-cased so the query carries "true" or "false"; the POST has a null body,
        /// so all input is in the URL.
        /// </summary>
        public Task<BasketValidation> ValidateBasketAsync(string basketId, bool validateWithPOS = true, bool checkUpsell = true) {
            var url = createUrl($"/baskets/{Uri.EscapeUriString(basketId)}/validate", new Dictionary<string, string> {
                {"validatepos", validateWithPOS.ToString().ToLowerInvariant()},
                {"checkupsell", checkUpsell.ToString().ToLowerInvariant()}
            });
            return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PostAsync<BasketValidation>(url, null).Process());
        }


        /// <summary>
        /// Reshapes modifier-keyed custom fields into a list of { ModifierId, Fields: [{ Id, Value
        /// }] }, and null or empty input yields null. Example: {5: [field 9 = "x"]} becomes [{
        /// ModifierId 5, Fields [{ Id 9, Value "x" }] }]. Both Selects are lazy and run when the
        /// result is enumerated.
        /// </summary>
        private static object PrepareCustomFieldsRequestParameter(
            IDictionary<long, IList<BasketChoiceCustomField>> customFields) {
            return customFields == null || !customFields.Any() ? null
                : customFields.Select(pair => new {
                    ModifierId = pair.Key,
                    Fields = pair.Value.Select(field => new {
                        Id = field.FieldId,
                        Value = field.Value
                    })
                });
        }


        /// <summary>
        /// Takes apiKey then baseUrl, while the constructor takes baseUrl then apiKey, so the
        /// arguments swap places on the next lines. JsonRestClient gets a factory instead of an
        /// HttpClient, so when and how often clients are created is up to it.
        /// </summary>
        public static IMellaniaClient CreateJsonClient(
            string apiKey, string baseUrl, string applicationName, string version, string deviceId,
            HttpMessageHandler handler, ICircuitBreaker circuitBreaker = null) {
            var restClient = new JsonRestClient(applicationName, version, deviceId, () => CreateHttpClient(handler), circuitBreaker);
            return new MellaniaClient(baseUrl, apiKey, restClient);
        }


        /// <summary>
        /// A null handler gives a default HttpClient; otherwise the client wraps the given handler.
        /// </summary>
        private static HttpClient CreateHttpClient(HttpMessageHandler handler) {
            return handler != null ? new HttpClient(handler) : new HttpClient();
        }


        #region Loyalty

        /// <summary>
        /// The query always asks for checkrewards and checkbalance with the literal "true", and the
        /// wrapper payload is reduced to its Schemes.
        /// </summary>
        public Task<IEnumerable<LoyaltyScheme>> GetLoyaltySchemes(string basketId, string authToken) {
            var url = createUrl($"/baskets/{Uri.EscapeUriString(basketId)}/loyaltyschemes",
                new Dictionary<string, string> {
                    {"authtoken", authToken},
                    {"checkrewards", "true"},
                    {"checkbalance", "true"}
                });
            return MellaniaPolicy.Retry.ExecuteAsync(() => _client
                .GetAsync<LoyaltySchemesPayload>(url)
                .Process(payload => payload.Schemes));
        }

        /// <summary>
        /// POSTs to the same loyaltyschemes URL the getter uses, but authtoken, scheme, membership
        /// number and both check flags go in the body, the flags as booleans; the result is the
        /// whole scheme list.
        /// </summary>
        public Task<IEnumerable<LoyaltyScheme>> CreateLoyaltyMembership(
            string basketId, string membershipNumber, long schemeId, string authToken) {
            var url = createUrl($"/baskets/{Uri.EscapeUriString(basketId)}/loyaltyschemes");
            var data = new {
                authtoken = authToken,
                schemeid = schemeId,
                membershipnumber = membershipNumber,
                checkrewards = true,
                checkbalance = true
            };
            return MellaniaPolicy.Retry.ExecuteAsync(() => _client
                .PostAsync<LoyaltySchemesPayload>(url, data)
                .Process(payload => payload.Schemes));
        }

        /// <summary>
        /// membershipId enters the query through long.ToString, and the reward list is unwrapped
        /// from the payload.
        /// </summary>
        public Task<IEnumerable<LoyaltyReward>> GetQualifyingRewards(string basketId, string authToken, long membershipId) {
            var url = createUrl($"/baskets/{Uri.EscapeUriString(basketId)}/loyaltyrewards/qualifying",
                new Dictionary<string, string> {
                    {"authtoken", authToken},
                    {"membershipid", membershipId.ToString()}
                });
            return MellaniaPolicy.Retry.ExecuteAsync(() => _client
                .GetAsync<LoyaltyRewardsPayload>(url)
                .Process(payload => payload.Rewards));
        }

        /// <summary>
        /// Unlike GetQualifyingRewards, no authtoken is sent; only the membership id and the key
        /// appear in the query.
        /// </summary>
        public Task<IEnumerable<LoyaltyReward>> GetAppliedRewards(string basketId, long membershipId) {
            var url = createUrl($"/baskets/{Uri.EscapeUriString(basketId)}/loyaltyrewards",
                new Dictionary<string, string> {
                    {"membershipid", membershipId.ToString()}
                });
            return MellaniaPolicy.Retry.ExecuteAsync(() => _client
                .GetAsync<LoyaltyRewardsPayload>(url)
                .Process(payload => payload.Rewards));
        }

        /// <summary>
        /// The path ends with "byref/", so createUrl produces ".../byref/?key=..."; the references
        /// list goes alongside membershipId, and the response is read as a Basket.
        /// </summary>
        public Task<Basket> ApplyRewards(string basketId, long membershipId, List<string> references)
        {
			var url = createUrl($"/baskets/{Uri.EscapeUriString(basketId)}/loyaltyrewards/byref/");
			var data = new {
				membershipId,
				references
			};
			return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PutAsync<Basket>(url, data).Process());
        }

        /// <summary>
        /// DELETE of one applied reward, with its numeric id as the last path segment.
        /// </summary>
        public Task<Basket> UnApplyReward(string basketId, long rewardId) {
            var url = createUrl($"/baskets/{Uri.EscapeUriString(basketId)}/loyaltyrewards/{rewardId.ToString()}");
            return MellaniaPolicy.Retry.ExecuteAsync(() => _client.DeleteAsync<Basket>(url).Process());
        }
        #endregion Loyalty

        /// <summary>
        /// Basket custom fields are set with PUT carrying id and value, and removed by
        /// RemoveCustomFieldAsync with DELETE and the id in the path.
        /// </summary>
        public Task<Basket> SetCustomFieldAsync(string basketId, long customFieldId, string customFieldValue)
        {
			var url = createUrl($"/baskets/{Uri.EscapeUriString(basketId)}/customfields");
			var data = new {
				id = customFieldId,
				value = customFieldValue
			};
			return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PutAsync<Basket>(url, data).Process());
        }

        public Task<Basket> RemoveCustomFieldAsync(string basketId, long customFieldId)
        {
            var url = createUrl($"/baskets/{Uri.EscapeUriString(basketId)}/customfields/{customFieldId.ToString()}");
            return MellaniaPolicy.Retry.ExecuteAsync(() => _client.DeleteAsync<Basket>(url).Process());
        }
        
        /// <summary>
        /// items must not be null: Enumerable.Select throws ArgumentNullException at once, before
        /// any request is made. Each item is reduced to its id and quantity.
        /// </summary>
        public Task<Basket> AddUpsellItemsAsync(
            string basketId, IList<BasketUpsellItem> items) {
            var url = createUrl($"/baskets/{Uri.EscapeUriString(basketId)}/upsell");
            var data = new {
                items = items.Select(item => new {
                    id = item.Id,
                    quantity = item.Quantity
                })
            };
            return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PostAsync<Basket>(url, data).Process());
        }


        /// <summary>
        /// Posts the target vendor id as tovendorid and reads the response as a
        /// BasketTransferResult rather than a Basket.
        /// </summary>
        public Task<BasketTransferResult> Transfer(string basketId, long toVendorId)
        {
            var url = createUrl($"/baskets/{Uri.EscapeUriString(basketId)}/transfer");
            var data = new
            {
                tovendorid = toVendorId
            };
            return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PostAsync<BasketTransferResult>(url, data).Process());
        }


        /// <summary>
        /// The only call here not wrapped in MellaniaPolicy.Retry, so this method issues the
        /// metrics POST once; the metric objects go in the body as they are.
        /// </summary>
        public Task LogMetrics(string source, IList<TimedMetric> timedMetrics) {
            var url = createUrl("/metrics");
            var data = new {
                source = source,
                metrics = timedMetrics
            };
            return _client.PostAsync<EmptyPayload>(url, data).Process();
        }

        /// <summary>
        /// With a basket id the query gains basket=&lt;id&gt; from GetBasketOptions; without one
        /// only the key is sent.
        /// </summary>
        public Task<IEnumerable<Category>> GetMenuAsync(long restaurantId, string basketId=null) {
            var url = createUrl($"/restaurants/{restaurantId}/menu", GetBasketOptions(basketId));

            return MellaniaPolicy.Retry.ExecuteAsync(() => _client
                                                           .GetAsync<MenuPayload>(url)
                                                           .Process(
                                                               payload => {
                                                                    // ToList fixes one set of category objects, so the
                                                                    // ones whose images are updated below are the same
                                                                    // ones returned.
                                                                    var categories = payload.Categories.ToList();
                                                                    // A blank ImagePath skips all image updates and
                                                                    // returns the categories as received.
                                                                    if (!string.IsNullOrWhiteSpace(payload.ImagePath)) {
                                                                        foreach (var category in categories) {
                                                                            category.Images.SetImageUrls(payload.ImagePath);
                                                                        }

                                                                        // Products of every category are visited, then each
                                                                        // product's labels; a null label list is treated as
                                                                        // empty.
                                                                        foreach(var product in categories.SelectMany(category => category.Products)) {
                                                                            product.Images.SetImageUrls(payload.ImagePath);
                                                                            var labels = product.MenuItemLabels;
                                                                            foreach(var label in labels ?? Enumerable.Empty<MenuItemLabel>()) {
                                                                                label.Images.SetImageUrls(payload.ImagePath);
                                                                            }
                                                                        }


                                                                    }
                                                                    return categories.AsEnumerable();
                                                               }
                                                           ));
        }

        /// <summary>
        /// Shallow variant: hits /options with the optional basket query, then sets option and
        /// label image URLs in place before returning the groups.
        /// </summary>
        public Task<IEnumerable<OptionGroup>> GetProductOptionGroupsShallowAsync(long productId, string basketId=null) {
            var url = createUrl($"/products/{productId}/options", GetBasketOptions(basketId));

            return MellaniaPolicy.Retry.ExecuteAsync(() => _client
                                                           .GetAsync<OptionGroupsPayload>(url)
                                                           .Process(
                                                               payload => {
                                                                   ProcessOptionImageUrls(payload);

                                                                   return payload.OptionGroups;
                                                               }
                                                           ));
        }

        /// <summary>
        /// Deep variant uses /modifiers, takes no basket id and does not call
        /// ProcessOptionImageUrls, so option images come back as the payload delivered them.
        /// </summary>
        public Task<IEnumerable<OptionGroup>> GetProductOptionGroupsDeepAsync(long productId) {
            var url = createUrl($"/products/{productId}/modifiers");

            return MellaniaPolicy.Retry.ExecuteAsync(() => _client
                                                           .GetAsync<OptionGroupsPayload>(url)
                                                           .Process(payload => payload.OptionGroups));
        }

        /// <summary>
        /// Same image handling as the shallow call, applied to the option groups nested under one
        /// option.
        /// </summary>
        public Task<IEnumerable<OptionGroup>> GetNestedOptionGroupsAsync(long optionId, string basketId=null) {
            var url = createUrl($"/options/{optionId}/nested", GetBasketOptions(basketId));

            return MellaniaPolicy.Retry.ExecuteAsync(() => _client
                                                           .GetAsync<OptionGroupsPayload>(url)
                                                           .Process(payload => {
                                                               ProcessOptionImageUrls(payload);

                                                               return payload.OptionGroups;
                                                           }));
        }

        /// <summary>
        /// Mutates the payload in place: with a non-blank ImagePath, every option in every group,
        /// and each of its labels when the label list is not null, gets SetImageUrls with that
        /// path. Groups themselves get no image update.
        /// </summary>
        private void ProcessOptionImageUrls(OptionGroupsPayload payload) {
            if (!string.IsNullOrWhiteSpace(payload.ImagePath)) {
                foreach (var option in payload.OptionGroups.SelectMany(optionGroup => optionGroup.Options)) {
                    option.Images.SetImageUrls(payload.ImagePath);
                    var labels = option.MenuItemLabels;
                    foreach (var label in labels ?? Enumerable.Empty<MenuItemLabel>())
                        label.Images.SetImageUrls(payload.ImagePath);
                }
            }

        }

        /// <summary>
        /// Returns a single OptionGroup directly, so no wrapper payload and no image update is
        /// involved.
        /// </summary>
        public Task<OptionGroup> GetOptionGroup(long optionGroupId, string basketId = null) {
            var url = createUrl($"/optiongroups/{optionGroupId.ToString()}", GetBasketOptions(basketId));

            return MellaniaPolicy.Retry.ExecuteAsync(() => _client
                                                            .GetAsync<OptionGroup>(url)
                                                            .Process());
        }

        /// <summary>
        /// Same pattern as the menu: materialize with ToList, apply a non-blank ImagePath to each
        /// disclaimer, then return that list.
        /// </summary>
        public Task<IEnumerable<MenuItemLabelDisclaimer>> GetMenuItemLabelDisclaimersAsync(long restaurantId) {
		    var url = createUrl($"/restaurants/{restaurantId.ToString()}/disclaimers");

		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client
		                                                   .GetAsync<DisclaimersPayload>(url)
		                                                   .Process(payload => {
														       var disclaimers = payload.Disclaimers.ToList();
														       if (!string.IsNullOrWhiteSpace(payload.ImagePath)) {
														           foreach (var disclaimer in disclaimers) {
														               disclaimer.Images.SetImageUrls(payload.ImagePath);
														           }
														       }
														       return disclaimers.AsEnumerable();
													       }));
        }

        /// <summary>
        /// A null or empty basket id yields null, so createUrl starts a fresh dictionary holding
        /// only the key; a whitespace-only id is not empty and is still sent.
        /// </summary>
        private IDictionary<string, string> GetBasketOptions(string basketId=null) {
            return !string.IsNullOrEmpty(basketId)
                ? new Dictionary<string, string> { {"basket", basketId} }
                : null;
        }

        /// <summary>
        /// Fetches brand data with no parameters besides the key.
        /// </summary>
        public Task<Brand> GetBrand() {
		    var url = createUrl("/brand");
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client.GetAsync<Brand>(url).Process());
	    }
        
        /// <summary>
        /// The three "near" lookups share /restaurants/near and differ only in how the location is
        /// given: zip, free-text address, or latitude and longitude.
        /// </summary>
        public Task<IEnumerable<Restaurant>> GetRestaurantsNearZipAsync(
		    string zipCode, int radius, int limit) {
		    var url = createUrl("/restaurants/near", new Dictionary<string, string> {
			    { "zip", zipCode },
			    { "radius", radius.ToString() },
			    { "limit", limit.ToString() }
		    });
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client
			    .GetAsync<RestaurantListPayload>(url)
			    .Process(payload => payload.Restaurants));
	    }

	    /// <summary>
	    /// createUrl escapes the address with EscapeDataString, so spaces and commas in it are
	    /// percent-encoded.
	    /// </summary>
	    public Task<IEnumerable<Restaurant>> GetRestaurantsNearAddressAsync(
		    string address, int radius, int limit) {
		    var url = createUrl("/restaurants/near", new Dictionary<string, string> {
			    { "address", address },
			    { "radius", radius.ToString() },
			    { "limit", limit.ToString() }
		    });
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client
			    .GetAsync<RestaurantListPayload>(url)
			    .Process(payload => payload.Restaurants));
	    }

	    public Task<IEnumerable<Restaurant>> GetRestaurantsNearAsync(
		    double latitude, double longitude, int radius, int limit) {
		    // en-us number formatting forces '.' as the decimal separator; under a culture such as
		    // German the plain ToString would write a comma instead.
		    var url = createUrl("/restaurants/near", new Dictionary<string, string> {
			    { "lat", latitude.ToString(new CultureInfo("en-us").NumberFormat) },
			    { "long", longitude.ToString(new CultureInfo("en-us").NumberFormat) },
			    { "radius", radius.ToString() },
			    { "limit", limit.ToString() }
		    });
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client
			    .GetAsync<RestaurantListPayload>(url)
			    .Process(payload => payload.Restaurants));
	    }

	    /// <summary>
	    /// Phone number and store reference lookups return lists unwrapped from
	    /// RestaurantListPayload, while the slug lookup below returns a single Restaurant.
	    /// </summary>
	    public Task<IEnumerable<Restaurant>> GetRestaurantsByPhoneNumberAsync(string phoneNumber) {
		    var url = createUrl($"/restaurants/bytelephone/{Uri.EscapeUriString(phoneNumber)}");
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client
			    .GetAsync<RestaurantListPayload>(url)
			    .Process(payload => payload.Restaurants));
	    }

	    public Task<IEnumerable<Restaurant>> GetRestaurantsByStoreReferenceAsync(string storeReference) {
		    var url = createUrl($"/restaurants/byref/{Uri.EscapeUriString(storeReference)}");
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client
			    .GetAsync<RestaurantListPayload>(url)
			    .Process(payload => payload.Restaurants));
	    }

	    public Task<Restaurant> GetRestaurantBySlugAsync(string slug) {
		    var url = createUrl($"/restaurants/byslug/{Uri.EscapeUriString(slug)}");
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client.GetAsync<Restaurant>(url).Process());
	    }
        
        /// <summary>
        /// restaurantId.ToString passes through EscapeUriString unchanged, since its digits need no
        /// escaping.
        /// </summary>
        public Task<Restaurant> GetRestaurantAsync(long restaurantId) {
		    var url = createUrl($"/restaurants/{Uri.EscapeUriString(restaurantId.ToString())}");
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client.GetAsync<Restaurant>(url).Process());
	    }

	    /// <summary>
	    /// The hours list is taken from the payload's VendorDayHours.
	    /// </summary>
	    public Task<IEnumerable<Hours>> GetRestaurantHoursAsync(long restaurantId) {
		    var url = createUrl($"/restaurants/{Uri.EscapeUriString(restaurantId.ToString())}/hours");
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client
			    .GetAsync<RestaurantHoursPayload>(url)
			    .Process(payload => payload.VendorDayHours));
	    }

	    /// <summary>
	    /// Dates go out as eight digits, year then month then day, with no separators; any time of
	    /// day in from or to is dropped.
	    /// </summary>
	    public Task<IList<RestaurantCalendar>> GetRestaurantCalendarAsync(
		    long restaurantId, DateTime from, DateTime to) {
		    var url = createUrl($"/restaurants/{Uri.EscapeUriString(restaurantId.ToString())}/calendars",
			    new Dictionary<string, string> {
				    { "from", from.ToString("yyyyMMdd") },
				    { "to", to.ToString("yyyyMMdd") }
			    });
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client
			    .GetAsync<CalendarPayload>(url)
			    .Process(payload => payload.Calendar));
	    }

	    /// <summary>
	    /// deliverymode and timemode go as the enums' member names without lower-casing, unlike the
	    /// modes sent elsewhere. A given time is converted to UTC and formatted "yyyyMMdd HH:mm",
	    /// and with no time the field is an empty string. Example: 14:05 local in a zone one hour
	    /// ahead of UTC is sent as 13:05.
	    /// </summary>
	    public Task<DeliveryAvailability> CheckDeliveryCoverageAsync(
		    long restaurantId, DeliveryAddress address,
		    DeliveryMode mode, TimeMode timeMode, DateTime? time = null) {
		    var url = createUrl(
			    $"/restaurants/{Uri.EscapeUriString(restaurantId.ToString())}/checkdeliverycoverage");
		    var data = new {
			    deliverymode = mode.ToString(),
			    streetAddress = address.StreetAddress,
			    city = address.City,
			    zipCode = address.ZipCode,
			    timemode = timeMode.ToString(),
			    deliverytime = time?.ToUniversalTime().ToString("yyyyMMdd HH:mm") ?? string.Empty
		    };
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PostAsync<DeliveryAvailability>(url, data).Process());
	    }

	    /// <summary>
	    /// email and contactnumber are the wire names for emailAddress and contactNumber; the other
	    /// fields take their parameter names.
	    /// </summary>
	    public Task<User> CreateUserAsync(
		    string firstName, string lastName, string emailAddress, string password, string reference,
		    string contactNumber = null) {
		    var url = createUrl("/users/create");
		    var data = new {
			    firstName,
			    lastName,
			    email = emailAddress,
			    password,
			    reference,
			    contactnumber = contactNumber
		    };
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PostAsync<User>(url, data).Process());
	    }

	    /// <summary>
	    /// The body names the user by provider and authproviderid rather than a password, and
	    /// carries the optional basket id as basketid.
	    /// </summary>
	    public Task<User> CreateOrGetSSOUserAsync(
		    string firstName, string lastName, string emailAddress, string authProviderId, string provider,
		    string contactNumber = null, string basketId=null) {
		    var url = createUrl("/users/getorcreate");
		    var data = new {
			    firstName,
			    lastName,
			    email = emailAddress,
			    provider,
			    authproviderid = authProviderId,
			    contactnumber = contactNumber,
			    basketid = basketId
		    };
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PostAsync<User>(url, data).Process());
	    }

	    /// <summary>
	    /// The response is an AuthenticationPayload, from which only User is returned; basketId
	    /// travels with the credentials.
	    /// </summary>
	    public Task<User> AuthenticateUserAsync(string emailAddress, string password, string basketId=null) {
		    var url = createUrl("/users/authenticate");
		    var data = new {
			    email = emailAddress,
			    password,
			    basketId
		    };
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client
			    .PostAsync<AuthenticationPayload>(url, data)
			    .Process(payload => payload.User));
	    }

	    /// <summary>
	    /// The auth token is the path segment naming the user; the same URL serves GET here, PUT in
	    /// UpdateUserAsync and DELETE in RemoveAuthenticationTokenAsync.
	    /// </summary>
	    public Task<User> GetUserAsync(string authToken) {
		    var url = createUrl($"/users/{Uri.EscapeUriString(authToken)}");
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client.GetAsync<User>(url).Process());
	    }

	    public Task<User> UpdateUserAsync(string authToken, string firstName, string lastName, string emailAddress) {
		    var url = createUrl($"/users/{Uri.EscapeUriString(authToken)}");
		    var data = new {
			    firstName,
			    lastName,
			    email = emailAddress
		    };
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PutAsync<User>(url, data).Process());
	    }

	    /// <summary>
	    /// DELETE on the user URL, with the response read as a User.
	    /// </summary>
	    public Task<User> RemoveAuthenticationTokenAsync(string authToken) {
		    var url = createUrl($"/users/{Uri.EscapeUriString(authToken)}");
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client.DeleteAsync<User>(url).Process());
	    }

	    /// <summary>
	    /// The order list is taken from RecentOrdersPayload.Orders.
	    /// </summary>
	    public Task<IEnumerable<OrderStatus>> ListRecentOrdersAsync(string authToken) {
		    var url = createUrl($"/users/{Uri.EscapeUriString(authToken)}/recentorders");
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client
			    .GetAsync<RecentOrdersPayload>(url)
			    .Process(payload => payload.Orders));
	    }

	    public Task<OrderStatus> GetOrderAsync(string orderId) {
		    var url = createUrl($"/orders/{Uri.EscapeUriString(orderId)}");
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client.GetAsync<OrderStatus>(url).Process());
	    }

        /// <summary>
        /// Posts an empty anonymous object as the body, not null as CancelOrderAsync does.
        /// </summary>
        public Task<OrderStatus> NotifyCurbsideArrived(string orderId) {
            var url = createUrl($"/orders/{Uri.EscapeUriString(orderId)}/arrival");
            var data = new {};
            return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PostAsync<OrderStatus>(url, data).Process());
        }
        
        /// <summary>
        /// The body field is emailAddress, taken from the parameter name, unlike the "email" field
        /// the user methods send.
        /// </summary>
        public Task StartForgotPasswordAsync(string emailAddress) {
		    var url = createUrl("/users/forgotpassword");
		    var data = new {
			    emailAddress
		    };
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PostAsync<EmptyPayload>(url, data).Process());
	    }

	    /// <summary>
	    /// The response is read as EmptyPayload, and the returned Task carries no value.
	    /// </summary>
	    public Task ChangePasswordAsync(
		    string authToken, string currentPassword, string newPassword) {
		    var url = createUrl($"/users/{Uri.EscapeUriString(authToken)}/password");
		    var data = new {
			    currentPassword,
			    newPassword
		    };
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client
			    .PostAsync<EmptyPayload>(url, data)
			    .Process());
	    }

	    public Task<IEnumerable<Fave>> ListUserFavesAsync(string authToken) {
		    var url = createUrl($"/users/{Uri.EscapeUriString(authToken)}/faves");
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client
			    .GetAsync<UserFavesPayload>(url)
			    .Process(payload => payload.Faves));
	    }

	    /// <summary>
	    /// The response carries a list of faves and only the first is returned; an empty list makes
	    /// First throw InvalidOperationException.
	    /// </summary>
	    public Task<Fave> CreateFaveFromBasketAsync(string authToken, string basketId, string description) {
		    var url = createUrl($"/users/{Uri.EscapeUriString(authToken)}/faves");
		    var data = new {
			    basketId,
			    faveDescription = description
		    };
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PostAsync<UserFavesPayload>(url, data)
			    .Process(payload => payload.Faves.First()));
	    }

	    public Task DeleteFaveAsync(string authToken, long faveId) {
		    var url = createUrl($"/users/{Uri.EscapeUriString(authToken)}/faves/{faveId}");
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client.DeleteAsync<EmptyPayload>(url).Process());
	    }

	    public Task<IEnumerable<FaveLocation>> ListUserFaveLocationsAsync(string authToken) {
		    var url = createUrl($"/users/{Uri.EscapeUriString(authToken)}/favelocations");
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client
			    .GetAsync<UserFaveLocationsPayload>(url)
			    .Process(payload => payload.FaveLocations));
	    }

	    /// <summary>
	    /// vendorId is a string here but a long in DeleteFaveLocationAsync; both end up as the last
	    /// path segment, and this POST has a null body.
	    /// </summary>
	    public Task<FaveLocation> CreateFaveLocationAsync(string authToken, string vendorId) {
		    var url = createUrl($"/users/{Uri.EscapeUriString(authToken)}/favelocations/{vendorId}");
		    return
			    MellaniaPolicy.Retry.ExecuteAsync(() => _client.PostAsync<FaveLocation>(url, null).Process());
	    }

	    public Task DeleteFaveLocationAsync(string authToken, long vendorId) {
		    var url = createUrl($"/users/{Uri.EscapeUriString(authToken)}/favelocations/{vendorId}");
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client.DeleteAsync<EmptyPayload>(url).Process());
	    }

	    public Task DeleteBillingAccountAsync(string authToken, long billingAccountId) {
		    var url = createUrl($"/users/{Uri.EscapeUriString(authToken)}/billingaccounts/{billingAccountId}");
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client.DeleteAsync<EmptyPayload>(url).Process());
	    }

	    public Task<User> ConvertGuestToUserAsync(string orderId, string password) {
		    var url = createUrl($"/orders/{Uri.EscapeUriString(orderId)}/createuser");
		    var data = new {
			    password
		    };
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PostAsync<User>(url, data).Process());
	    }

	    /// <summary>
	    /// authtoken joins the query only when non-blank; otherwise the URL carries only the key.
	    /// </summary>
	    public Task<DeliveryStatus> GetDeliveryStatusAsync(string orderId, string authToken) {
		    var queryObject = new Dictionary<string, string>();
		    if (!string.IsNullOrWhiteSpace(authToken)) {
			    queryObject["authtoken"] = authToken;
		    }
		    var url = createUrl(
			    $"/orders/{Uri.EscapeUriString(orderId)}/deliverystatus", queryObject);
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client.GetAsync<DeliveryStatus>(url).Process());
	    }

	    public Task<ContactOptions> GetContactOptionsAsync(string authToken) {
		    var url = createUrl($"/users/{Uri.EscapeUriString(authToken)}/contactoptions");
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client
			    .GetAsync<ContactOptions>(url)
			    .Process());
	    }

	    /// <summary>
	    /// Sends the four contact flags as booleans under lower-case wire names to the URL
	    /// GetContactOptionsAsync reads.
	    /// </summary>
	    public Task<ContactOptions> UpdateContactOptionsAsync(
		    string authToken, bool optIn, bool followUps, bool upsell, bool emailReceipts) {
		    var url = createUrl($"/users/{Uri.EscapeUriString(authToken)}/contactoptions");
		    var data = new {
			    optin = optIn,
			    followups = followUps,
			    upsell,
			    emailreceipts = emailReceipts
		    };
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client
			    .PutAsync<ContactOptions>(url, data)
			    .Process());
	    }

	    /// <summary>
	    /// Contact details are a single string, unwrapped from ContactDetailsPayload both here and
	    /// in UpdateContactDetailsAsync.
	    /// </summary>
	    public Task<string> GetContactDetailsAsync(string authToken) {
		    var url = createUrl($"/users/{Uri.EscapeUriString(authToken)}/contactdetails");
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client
			    .GetAsync<ContactDetailsPayload>(url)
			    .Process(payload => payload.ContactDetails));
	    }

	    public Task<string> UpdateContactDetailsAsync(string authToken, string contactDetails) {
		    var url = createUrl($"/users/{Uri.EscapeUriString(authToken)}/contactdetails");
		    var data = new {
			    contactdetails = contactDetails
		    };
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client
			    .PutAsync<ContactDetailsPayload>(url, data)
			    .Process(payload => payload.ContactDetails));
	    }
        
        /// <summary>
        /// Same deferred pattern as BuildOrderSubmission: the /feedback URL is fixed here, and the
        /// builder's delegate posts its payload under MellaniaPolicy.Retry when invoked.
        /// </summary>
        public IFeedbackSubmissionBuilder BuildFeedbackSubmission() {
            var url = createUrl("/feedback");
            return new FeedbackSubmissionBuilder(
                payload => MellaniaPolicy.Retry.ExecuteAsync(() => _client.PostAsync<EmptyPayload>(url, payload).Process()));
        }

        /// <summary>
        /// basketid is added only when non-blank, while resultUrl is added when merely non-empty,
        /// so a whitespace resultUrl is still sent. The provider's path segment comes from
        /// GetProviderDescription, and RedirectUrl must parse as an absolute URI or new Uri throws
        /// UriFormatException.
        /// </summary>
        public Task<Uri> GetExternalLoginUriAsync(
		    ExternalLoginProvider provider, string basketId = null, string resultUrl=null) {
		    var queryObject = new Dictionary<string, string>();
		    if (!string.IsNullOrWhiteSpace(basketId)) {
			    queryObject["basketid"] = basketId;
		    }
		    if (!string.IsNullOrEmpty(resultUrl))
		    {
			    queryObject["resultUrl"] = resultUrl;
		    }
		    var url = createUrl(
			    $"/externalauth/{Uri.EscapeUriString(GetProviderDescription(provider))}/start",
		        queryObject);
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client
			    .GetAsync<ExternalAuthStartPayload>(url)
			    .Process(payload => new Uri(payload.RedirectUrl)));
	    }

	    /// <summary>
	    /// Finds the enum field named by value.ToString() and returns its DisplayAttribute
	    /// Description, falling back to the lower-cased member name. Example: a member Sample with
	    /// no attribute yields "sample". A value that is not a declared member has no such field,
	    /// so GetDeclaredField returns null and the next call throws.
	    /// </summary>
	    private string GetProviderDescription(ExternalLoginProvider value) {
		    var attribute = value.GetType().GetTypeInfo()
				    .GetDeclaredField(value.ToString())
				    .GetCustomAttributes(typeof(DisplayAttribute), false)
				    .SingleOrDefault() as DisplayAttribute;
		    return attribute == null ? value.ToString().ToLowerInvariant() : attribute.Description;
	    }
	    
	    /// <summary>
	    /// Posts to /arrivals/ with the order id in the body, unlike NotifyCurbsideArrived, which
	    /// puts it in the path; the OrderStatus read back is not exposed through the returned Task.
	    /// </summary>
	    public Task SetOrderArrivedAsync(string orderId) {
		    var url = createUrl("/arrivals/");
		    var data = new {
			    orderid = orderId
		    };
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PostAsync<OrderStatus>(url, data).Process());
	    }
	    
	    /// <summary>
	    /// Addresses the order by GUID; deliveryMode is lower-cased when present and null
	    /// otherwise, and null customFields become an empty list, so the field is a list of { id,
	    /// value } either way.
	    /// </summary>
	    public Task<ManualFireResult> ManualFireOrderByGuid(
		    string orderGuid, DeliveryMode? deliveryMode = null, IList<ManualFireCustomField> customFields = null) {
		    var url = createUrl($"/orders/byid/{Uri.EscapeUriString(orderGuid)}/manualfire");
		    var data = new {
			    deliverymode = deliveryMode?.ToString().ToLowerInvariant(),
			    customfields = (customFields ?? Enumerable.Empty<ManualFireCustomField>()).Select(field => new {
				    id = field.Id,
				    value = field.Value
			    })
		    };
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PostAsync<ManualFireResult>(url, data).Process());
	    }
	    
	    public Task<IEnumerable<DeliveryAddress>> ListDeliveryAddressesAsync(string authToken) {
		    var url = createUrl($"/users/{Uri.EscapeUriString(authToken)}/userdeliveryaddresses");
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client
			    .GetAsync<UserDeliveryAddressPayload>(url)
			    .Process(payload => payload.DeliveryAddresses));
	    }

	    public Task DeleteDeliveryAddress(string authToken, long deliveryAddressId) {
		    var url =
			    createUrl($"/users/{Uri.EscapeUriString(authToken)}/userdeliveryaddresses/{deliveryAddressId}");
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client.DeleteAsync<EmptyPayload>(url).Process());
	    }
        
        /// <summary>
        /// POST with a null body to the order's cancel URL; the response is read as an OrderStatus.
        /// </summary>
        public Task<OrderStatus> CancelOrderAsync(string orderId) {
		    var url = createUrl($"/orders/{Uri.EscapeUriString(orderId)}/cancel");
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PostAsync<OrderStatus>(url, null).Process());
	    }

	    /// <summary>
	    /// Posts to the order's edit URL with no body and reads back a Basket.
	    /// </summary>
	    public Task<Basket> EditOrderAsync(string orderId) {
		    var url = createUrl($"/orders/{Uri.EscapeUriString(orderId)}/edit");
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client.PostAsync<Basket>(url, null).Process());
	    }
	    
	    /// <summary>
	    /// Uses PUT, with the email address as the only body field.
	    /// </summary>
	    public Task NotifyOrderingAvailable(long restaurantId, string emailAddress) {
		    var url = createUrl($"/restaurants/{restaurantId}/notifyorderingavailable");
		    var data = new {
			    emailAddress
		    };
		    return MellaniaPolicy.Retry.ExecuteAsync(() => 
			    _client.PutAsync<EmptyPayload>(url, data).Process());
	    }
	    
	    /// <summary>
	    /// The auth token goes in the path and the vendor id in the query; the rewards come back as
	    /// an IList rather than an IEnumerable.
	    /// </summary>
	    public Task<IList<LoyaltyReward>> GetOffersAsync(long vendorId, string authToken) {
		    var queryObject = new Dictionary<string, string> {
			    { "vendorid", vendorId.ToString() }
		    };
		    var url = createUrl($"/users/{Uri.EscapeUriString(authToken)}/qualifyingrewards", queryObject);
		    return MellaniaPolicy.Retry.ExecuteAsync(() => _client
		                                                .GetAsync<OffersPayload>(url)
		                                                .Process(payload => payload.Rewards));
	    }

        /// <summary>
        /// Internal, so code outside this assembly gets an instance through CreateJsonClient. A
        /// null baseUrl throws NullReferenceException at EndsWith.
        /// </summary>
        internal MellaniaClient(string baseUrl, string apiKey, IRestClient client) {
            _apiKey = apiKey;
            _client = client;
            _baseUrl = baseUrl;
            // Appends '/' when missing, so "host/v1" becomes "host/v1/" and createUrl can add a
            // path without its leading slash.
            if (!_baseUrl.EndsWith("/")) _baseUrl += "/";
        }

        /// <summary>
        /// A leading '/' is added if missing and then all leading slashes are trimmed, so "brand",
        /// "/brand" and "//brand" all give "host/v1/brand". The caller's dictionary is changed in
        /// place by adding "key", which replaces any "key" the caller set. Values pass through
        /// EscapeDataString, keys do not, and a null value becomes empty, so {authtoken: null}
        /// yields "authtoken=" beside "key=K". Because the key is always present, the URL always
        /// has a '?'.
        /// </summary>
        private string createUrl(
            string url, IDictionary<string, string> parameters = null) {
            if (!url.StartsWith("/")) url = "/" + url;
            if (parameters == null) parameters = new Dictionary<string, string>();
            parameters["key"] = _apiKey;
            var escapedArguments = string.Join("&", parameters.Keys.Select(key => $"{key}={Uri.EscapeDataString(parameters[key] ?? string.Empty)}"));
            return $"{_baseUrl}{url.TrimStart('/')}?{escapedArguments}";
        }
    }
}
