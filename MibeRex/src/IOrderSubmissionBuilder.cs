/*
 * Defines a fluent builder that turns a basket into an order: each setter returns the builder for
 * chaining, and SubmitAsync yields the resulting OrderStatus.
 */
using MibeRex.Entities;
using System.Threading.Tasks;

namespace MibeRex
{
    /// <summary>
    /// Builds and submits an order from a basket
    /// </summary>
    public interface IOrderSubmissionBuilder
    {
        IOrderSubmissionBuilder ForUser(string authToken);

        IOrderSubmissionBuilder ForGuest(string firstName, string lastName, string emailAddress, string contactNumber, string reference);

        IOrderSubmissionBuilder WithContactNumber(string contactNumber);

        /// <summary>
        /// Every payment method takes an amount and a tip as decimals; this one selects the account
        /// by its long id.
        /// </summary>
        IOrderSubmissionBuilder PayWithBillingAccount(long accountId, decimal amount, decimal tip);

        /// <summary>
        /// Card expiry comes as separate year and month ints, and saveOnFile and country are
        /// required.
        /// </summary>
        IOrderSubmissionBuilder PayWithCreditCard(string cardNumber, int expiryYear, int expiryMonth, string cvv, string zipCode, bool saveOnFile, decimal amount, decimal tip, string country);

        IOrderSubmissionBuilder PayInStore(decimal amount, decimal tip);

        IOrderSubmissionBuilder WithOrderReference(string reference);

        Task<OrderStatus> SubmitAsync();

        /// <summary>
        /// pin defaults to null and is the only optional parameter in this builder.
        /// </summary>
        IOrderSubmissionBuilder PayWithGiftCard(string cardNumber, long schemeId, decimal amount, decimal tip, bool saveOnFile, string pin = null);

        IOrderSubmissionBuilder PayWithLevelUp(string token, decimal amount, decimal tip);
    }
}
