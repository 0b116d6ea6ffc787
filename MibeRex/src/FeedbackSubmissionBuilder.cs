/*
 * Gathers feedback details through chained calls into one private payload object, then hands that
 * object to an async delegate supplied at construction. Every setter writes into the same mutable
 * instance and returns the builder, so calls can come in any order, and repeating a call
 * overwrites the earlier value. Nothing is sent until SubmitAsync runs.
 */
using MibeRex.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MibeRex
{
    internal class FeedbackSubmissionBuilder : IFeedbackSubmissionBuilder
    {
        private readonly Func<object, Task> _submitter;
        private readonly SubmissionData _submission;

        public FeedbackSubmissionBuilder(Func<object, Task> submitter)
        {
            _submitter = submitter;
            _submission = new SubmissionData();
        }

        public IFeedbackSubmissionBuilder Provide(FeedbackCategory category)
        {
            // Stored as the enum member name in lowercase; ToLower follows the current culture's
            // casing rules.
            _submission.category = category.ToString().ToLower();
            return this;
        }

        public IFeedbackSubmissionBuilder About(FeedbackTarget target)
        {
            _submission.target = target.ToString().ToLower();
            return this;
        }

        public IFeedbackSubmissionBuilder WithBasket(string basketId)
        {
            _submission.basketid = basketId;
            return this;
        }

        public IFeedbackSubmissionBuilder ForUser(string authToken)
        {
            _submission.authtoken = authToken;
            return this;
        }

        /// <summary>
        /// ForUser and ForGuest fill separate fields, so calling both leaves the token and the
        /// guest details together in the payload.
        /// </summary>
        public IFeedbackSubmissionBuilder ForGuest(string fullName, string emailAddress)
        {
            _submission.fullname = fullName;
            _submission.email = emailAddress;
            return this;
        }

        public IFeedbackSubmissionBuilder WithRestaurant(long restaurantId)
        {
            _submission.vendorid = restaurantId;
            return this;
        }

        public IFeedbackSubmissionBuilder WithExtraData(IDictionary<string, string> data)
        {
            // Replaces any earlier list rather than merging, and a null dictionary throws here;
            // for example {"a":"1"} becomes one parameter with key a and value 1.
            _submission.data = data.Keys.Select(key => new SubmissionData.FeedbackParameter
            {
                key = key,
                value = data[key]
            }).ToList();
            return this;
        }

        public IFeedbackSubmissionBuilder WithFeedback(string feedback)
        {
            _submission.feedback = feedback;
            return this;
        }

        public IFeedbackSubmissionBuilder WithOrder(string orderId)
        {
            _submission.orderid = orderId;
            return this;
        }

        public Task SubmitAsync()
        {
            // Each call passes the same builder-owned instance, so a second submit sends any
            // changes made in between.
            return _submitter(_submission);
        }

        /// <summary>
        /// Unset fields stay null; vendorid is nullable so a missing restaurant stays null rather
        /// than 0.
        /// </summary>
        private class SubmissionData
        {
            public string target;
            public string category;
            public string authtoken;
            public long? vendorid;
            public string basketid;
            public string orderid;
            public string fullname;
            public string email;
            public string feedback;
            public IList<FeedbackParameter> data;

            public class FeedbackParameter
            {
                public string key;
                public string value;
            }
        }
    }
}
