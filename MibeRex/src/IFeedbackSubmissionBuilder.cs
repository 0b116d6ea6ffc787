/*
 * Defines a fluent feedback builder: each setter returns the same interface so calls can chain,
 * and SubmitAsync completes without returning data.
 */
using MibeRex.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MibeRex
{
    /// <summary>
    /// Builds and submits a feedback comment/rating
    /// </summary>
    public interface IFeedbackSubmissionBuilder
    {
        IFeedbackSubmissionBuilder Provide(FeedbackCategory category);

        IFeedbackSubmissionBuilder About(FeedbackTarget target);

        IFeedbackSubmissionBuilder WithBasket(string basketId);

        IFeedbackSubmissionBuilder ForUser(string authToken);

        /// <summary>
        /// Takes a full name and an email address instead of the auth token that ForUser takes.
        /// </summary>
        IFeedbackSubmissionBuilder ForGuest(string fullName, string emailAddress);

        IFeedbackSubmissionBuilder WithRestaurant(long restaurantId);

        /// <summary>
        /// Extra data is free-form string-to-string pairs.
        /// </summary>
        IFeedbackSubmissionBuilder WithExtraData(IDictionary<string, string> data);

        IFeedbackSubmissionBuilder WithFeedback(string feedback);

        IFeedbackSubmissionBuilder WithOrder(string orderId);

        Task SubmitAsync();
    }
}
