/*
 * Fluent builder that accumulates an order submission in one private SubmissionData object and
 * hands it to the submitter delegate when SubmitAsync is called. The user methods say who the
 * order is for, the contact and reference setters fill single fields, and each payment method
 * appends one BillingAccountData entry, so calling several splits payment across methods. Every
 * setter returns the same builder, so calls can be chained in any order before submitting, and the
 * submitter receives the data typed only as object.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MibeRex.Entities;

namespace MibeRex
{
    internal class OrderSubmissionBuilder : IOrderSubmissionBuilder
    {
        /// <summary>
        /// One mutable instance per builder; every SubmitAsync passes this same object, so builder
        /// calls made after a submit change what a repeated submit sends.
        /// </summary>
        private readonly SubmissionData _submission;
        private readonly System.Func<object, Task<OrderStatus>> _submitter;

        public OrderSubmissionBuilder(System.Func<object, Task<OrderStatus>> submitter)
        {
            _submitter = submitter;
            _submission = new SubmissionData();
        }
        /// <summary>
        /// Calling ForUser after ForGuest switches usertype but keeps the guest name, email and
        /// reference already set; calling ForGuest after ForUser likewise keeps the token.
        /// </summary>
        public IOrderSubmissionBuilder ForUser(string authToken)
        {
            _submission.authtoken = authToken;
            _submission.usertype = "user";
            return this;
        }

        /// <summary>
        /// Also writes contactnumber, so a later WithContactNumber or ForGuest call replaces it;
        /// the last call wins.
        /// </summary>
        public IOrderSubmissionBuilder ForGuest(string firstName, string lastName, string emailAddress, string contactNumber, string reference)
        {
            _submission.usertype = "guest";
            _submission.firstname = firstName;
            _submission.lastname = lastName;
            _submission.emailaddress = emailAddress;
            _submission.contactnumber = contactNumber;
            _submission.reference = reference;
            return this;
        }

        public IOrderSubmissionBuilder WithContactNumber(string contactNumber)
        {
            _submission.contactnumber = contactNumber;
            return this;
        }

        /// <summary>
        /// The amount passed in excludes the tip: the entry stores amount + tip and records the tip
        /// in tipportion, e.g. amount 20.00 and tip 3.00 store 23.00 with tipportion 3.00. Every
        /// payment method below does the same.
        /// </summary>
        public IOrderSubmissionBuilder PayWithBillingAccount(long accountId, decimal amount, decimal tip)
        {
            _submission.billingaccounts.Add(new BillingAccountData
            {
                billingmethod = "billingaccount",
                billingaccountid = accountId,
                amount = amount + tip,
                tipportion = tip
            });
            return this;
        }

        /// <summary>
        /// Card details are kept as given, with expiry year and month as separate integers and the
        /// card country alongside.
        /// </summary>
        public IOrderSubmissionBuilder PayWithCreditCard(string cardNumber, int expiryYear, int expiryMonth, string cvv, string zipCode, bool saveOnFile, decimal amount, decimal tip, string country)
        {
            _submission.billingaccounts.Add(new BillingAccountData
            {
                billingmethod = "creditcard",
                cardnumber = cardNumber,
                expirymonth = expiryMonth,
                expiryyear = expiryYear,
                cvv = cvv,
                zip = zipCode,
                saveonfile = saveOnFile,
                amount = amount + tip,
                tipportion = tip,
                country = country
            });
            return this;
        }

        /// <summary>
        /// A cash entry carries only the method, total and tip portion; every other field keeps its
        /// default.
        /// </summary>
        public IOrderSubmissionBuilder PayInStore(decimal amount, decimal tip)
        {
            _submission.billingaccounts.Add(new BillingAccountData
            {
                billingmethod = "cash",
                amount = amount + tip,
                tipportion = tip
            });
            return this;
        }

        /// <summary>
        /// Stores the given token under leveluptoken with no other account details.
        /// </summary>
        public IOrderSubmissionBuilder PayWithLevelUp(string token, decimal amount, decimal tip)
        {
            _submission.billingaccounts.Add(new BillingAccountData
            {
                billingmethod = "levelup",
                leveluptoken = token,
                amount = amount + tip,
                tipportion = tip
            });
            return this;
        }

        /// <summary>
        /// The billing fields list always starts with the card number entry under the name
        /// "number".
        /// </summary>
        public IOrderSubmissionBuilder PayWithGiftCard(string cardNumber, long schemeId, decimal amount, decimal tip, bool saveOnFile, string pin = null)
        {
            var billingAccountData = new BillingAccountData
            {
                billingmethod = "storedvalue",
                billingschemeid = schemeId,
                billingfields = new List<BillingFieldData> { new BillingFieldData { Name = "number", Value = cardNumber } },
                amount = amount + tip,
                tipportion = tip,
                saveonfile = saveOnFile
            };

            // A null, empty or whitespace pin adds no pin field, so the entry then has only the
            // number.
            if (!string.IsNullOrWhiteSpace(pin))
                billingAccountData.billingfields.Add(new BillingFieldData {Name = "pin", Value = pin});
            
            _submission.billingaccounts.Add(billingAccountData);
            return this;
        }

        /// <summary>
        /// Sets orderref, a field separate from the reference that ForGuest sets; each can be set
        /// without touching the other.
        /// </summary>
        public IOrderSubmissionBuilder WithOrderReference(string reference)
        {
            _submission.orderref = reference;
            return this;
        }

        /// <summary>
        /// Builder state is not reset, so a second call submits the same accumulated data,
        /// including every earlier payment entry.
        /// </summary>
        public Task<OrderStatus> SubmitAsync()
        {
            return _submitter.Invoke(_submission);
        }

        // ReSharper disable once InconsistentNaming, FieldCanBeMadeReadOnly.Local, MemberCanBePrivate.Local
        private class SubmissionData
        {
            // ReSharper disable NotAccessedField.Local
            public string usertype;
            public string authtoken;
            public string firstname;
            public string lastname;
            public string emailaddress;
            public string contactnumber;
            public string reference;
            public string orderref;
            /// <summary>
            /// Created with the object and readonly, so the payment methods can append without null
            /// checks; it stays empty if no payment method is called.
            /// </summary>
            public readonly List<BillingAccountData> billingaccounts = new List<BillingAccountData>();
            // ReSharper restore NotAccessedField.Local
        }

        // ReSharper disable once InconsistentNaming
        // ReSharper disable NotAccessedField.Local
        private class BillingAccountData
        {
            /// <summary>
            /// Fields a payment method does not set keep their defaults: null strings, zero numbers
            /// and false flags, e.g. a cash entry has billingaccountid 0 and cardnumber null.
            /// </summary>
            public string billingmethod;
            public string leveluptoken;
            public string cardnumber;
            public int expiryyear;
            public int expirymonth;
            public string cvv;
            public string zip;
            public bool saveonfile;
            public string country;
            public decimal amount { get; set; }
            public decimal tipportion { get; set; }
            public long billingaccountid;
            public long billingschemeid;
            public List<BillingFieldData> billingfields;
        }
    }
}
