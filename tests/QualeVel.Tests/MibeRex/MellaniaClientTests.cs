/*
 * Tests the client's HTTP handling against an in-memory handler that records each request and
 * answers with a fixed status and body. Each test builds a fresh ServerHandler and passes it to
 * Client, which builds a JSON client with a fixed key and base address. The tests then check the
 * exception thrown, the parsed result or the recorded requests. The last test switches the current
 * culture and puts it back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MibeRex;
using MibeRex.Exceptions;
using MibeRex.Responses;
using Xunit;

namespace QualeVel.Tests.MibeRex
{
    /// <summary>
    /// The client's own transport rules, against a handler that answers as the server would.
    /// </summary>
    public class MellaniaClientTests
    {
        /// <summary>
        /// Answers every request with the same status and body, and records each request so tests
        /// can check methods, headers, bodies and URLs.
        /// </summary>
        private class ServerHandler : HttpMessageHandler
        {
            private readonly HttpStatusCode _status;
            private readonly string _body;

            public ServerHandler(HttpStatusCode status, string body)
            {
                _status = status;
                _body = body;
            }

            /// <summary>
            /// Requests are kept in arrival order, so index 0 is the first call the test made.
            /// </summary>
            public List<HttpRequestMessage> Requests { get; } = new List<HttpRequestMessage>();

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                Requests.Add(request);
                // Setting RequestMessage ties the reply to its request, as a real transport
                // response would.
                return Task.FromResult(new HttpResponseMessage(_status)
                {
                    RequestMessage = request,
                    Content = new StringContent(_body)
                });
            }
        }

        /// <summary>
        /// Every client shares the key "test-key" and one base address, which is why each recorded
        /// URL must end in "?key=test-key".
        /// </summary>
        private static IMellaniaClient Client(ServerHandler handler) =>
            MellaniaClient.CreateJsonClient("test-key", "http://127.0.0.1:1/v1.1", "QualeVel", "1.0", "device", handler);

        [Fact]
        public async Task A400ReplySurfacesItsCodeAndMessageAndOtherFailuresAreInternalErrors()
        {
            // Under a 400 reply, num 201 in the body is read as ErrorCode.InvalidCoupon, and the
            // body's message becomes the exception message.
            var badRequest = new ServerHandler(HttpStatusCode.BadRequest, "{\"num\":201,\"message\":\"That coupon is not valid.\"}");
            var error = await Assert.ThrowsAsync<MellaniaApiException>(() => Client(badRequest).ApplyCouponAsync("b1", "NOPE"));
            Assert.Equal(ErrorCode.InvalidCoupon, error.Error.Code);
            Assert.Equal("That coupon is not valid.", error.Message);
            Assert.True(error.IsCustomerFriendlyError);

            // The same body under a 500 reply is not read: the error becomes an internal error
            // with no message and is not customer-friendly.
            var serverError = new ServerHandler(HttpStatusCode.InternalServerError, "{\"num\":201,\"message\":\"ignored\"}");
            error = await Assert.ThrowsAsync<MellaniaApiException>(() => Client(serverError).GetBasketAsync("b1"));
            Assert.Equal(ErrorCode.MellaniaInternalError, error.Error.Code);
            Assert.Null(error.Error.Message);
            Assert.False(error.IsCustomerFriendlyError);
        }

        [Fact]
        public async Task PutAndDeleteLeaveAsPostWithTheOverrideHeaderAndEveryUrlCarriesTheKey()
        {
            var handler = new ServerHandler(HttpStatusCode.OK, "{\"id\":\"b1\"}");
            var client = Client(handler);

            await client.SetTipAsync("b1", 2.5m);
            await client.RemoveCouponAsync("b1");
            await client.GetBasketAsync("b1");

            // The calls run in order SetTip, RemoveCoupon, GetBasket, so index 0 is the
            // PUT-as-POST and index 1 is the DELETE-as-POST.
            Assert.Equal(new[] { "POST", "POST", "GET" }, handler.Requests.Select(r => r.Method.Method));
            Assert.Equal(new[] { "PUT" }, handler.Requests[0].Headers.GetValues("X-HTTP-Method-Override"));
            Assert.Equal(new[] { "DELETE" }, handler.Requests[1].Headers.GetValues("X-HTTP-Method-Override"));
            Assert.False(handler.Requests[2].Headers.Contains("X-HTTP-Method-Override"));
            Assert.Equal("{\"tip\":2.5}", await handler.Requests[0].Content.ReadAsStringAsync());
            Assert.All(handler.Requests, r => Assert.EndsWith("?key=test-key", r.RequestUri.ToString()));
            Assert.Equal("http://127.0.0.1:1/v1.1/baskets/b1/tip?key=test-key", handler.Requests[0].RequestUri.ToString());
        }

        [Fact]
        public async Task DatesAndPricesAreReadInTheApiFormat()
        {
            // Dates arrive as compact year-month-day strings followed by hour:minute, with no
            // offset.
            var handler = new ServerHandler(HttpStatusCode.OK,
                "{\"id\":\"b1\",\"timewanted\":\"20240131 18:45\",\"earliestreadytime\":\"20240131 18:30\"}");

            var basket = await Client(handler).GetBasketAsync("b1");

            Assert.Equal(new DateTime(2024, 1, 31, 18, 45, 0), basket.TimeWanted);
            Assert.Equal(new DateTime(2024, 1, 31, 18, 30, 0), basket.EarliestReadyTime);

            // A price reads the same on a device whose decimal separator is a comma.
            var culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so a culture-bound parse could read
            // "1.50" as 150; the cost must still come out as 1.50.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                handler = new ServerHandler(HttpStatusCode.OK, "{\"upsellgroups\":[{\"items\":[{\"id\":1,\"cost\":\"$1.50\"}]}]}");
                var validation = await Client(handler).ValidateBasketAsync("b1");
                Assert.Equal(1.50m, validation.UpsellGroups.Single().Items.Single().Cost);
            }
            finally
            {
                // The culture is restored so other tests on this thread are not affected.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
