/*
 * Sends exceptions to the error store with extra context, after filtering out kinds that are not
 * stored: cancellations, UserFacingException, NetworkCircuitBreakerException, Mellania API errors
 * with codes above 100 and some WebException statuses. Stored errors carry the current basket id,
 * API error details when present, and the tag Safe.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using AppCore.Extensions;
using AppCore.Services;
using MibeRex.Exceptions;
using AppCore.Data.Exceptions;

namespace AppCore.Logging
{
    public class Logger : ILogger
    {
        private readonly IErrorStore _errorStore;
        private readonly IStateManager _stateManager;

        public Logger(IErrorStore errorStore, IStateManager stateManager)
        {
            _errorStore = errorStore;
            _stateManager = stateManager;
        }

        public void Error(Exception ex, IDictionary customData = null)
        {
            if(ShouldStoreError(ex))
            {
                // The caller's dictionary is extended in place, and Add throws for a key already
                // present, such as a caller-supplied Basket.
                customData = customData ?? new Dictionary<string, string>();
                if(_stateManager.CurrentBasket != null)
                    customData.Add("Basket", _stateManager.CurrentBasket.Id);
                var oloException = ex as MellaniaApiException;
                if(oloException != null)
                {
                    customData.Add("API Error Code", oloException.Error.Code.ToString());
                    customData.Add("API Error Message", oloException.Error.Message);
                    customData.Add("Request URI", oloException.Error.RequestUri.ToString());
                    customData.Add("Request Method", oloException.Error.RequestMethod.ToString());
                    customData.Add("Response Status", oloException.Error.ResponseStatus.ToString());
                }
                _errorStore.Store(ex, customData, new List<string> { "Safe" });
            }
        }

        private bool ShouldStoreError(Exception ex)
        {
            if(ex is TaskCanceledException || ex is UserFacingException || ex is NetworkCircuitBreakerException)
                return false;

            var oloEx = ex as MellaniaApiException;
            // Codes up to 100 are stored: code 100 is stored, code 101 is not.
            if(oloEx != null)
                return (int)oloEx.Error.Code <= 100;

            var webEx = ex as WebException;
            // The numeric status is cast to the private enum below, so a WebException is stored
            // unless In matches its status against NameResolutionFailure or ConnectFailure.
            if(webEx != null)
                return !((FullWebExceptionStatus)webEx.Status).In(FullWebExceptionStatus.NameResolutionFailure, FullWebExceptionStatus.ConnectFailure);

            var aggregate = ex as AggregateException;
            // Recurses into inner exceptions: an aggregate is stored if any one of them would be.
            if(aggregate != null)
                return aggregate.InnerExceptions.Any(ShouldStoreError);

            return true;
        }

        public void Trace(string message)
        {
        }

        /// <summary>
        /// Values follow declaration order from 0, so each member must keep the position of the
        /// same-named System.Net.WebExceptionStatus value for the cast above to match.
        /// </summary>
        private enum FullWebExceptionStatus
        {
            Success,
            NameResolutionFailure,
            ConnectFailure,
            ReceiveFailure,
            SendFailure,
            PipelineFailure,
            RequestCanceled,
            ProtocolError,
            ConnectionClosed,
            TrustFailure,
            SecureChannelFailure,
            ServerProtocolViolation,
            KeepAliveFailure,
            Pending,
            Timeout,
            ProxyNameResolutionFailure,
            UnknownError,
            MessageLengthLimitExceeded,
            CacheEntryNotFound,
            RequestProhibitedByCachePolicy,
            RequestProhibitedByProxy
        }
    }
}
