/*
 * Drops a navigation request that repeats the last shown one within 500 ms, and otherwise runs the
 * caller's show action. ShowViewModel asks allowViewModelRequest, then records the accepted
 * request with the clock's UTC time before running the body. Blocked requests leave the record
 * untouched.
 */
using System;
using AppCore.Extensions;
using MvvmCross.Core.ViewModels;

namespace AppCore.Presentation
{
    public class ViewModelRequestBroker
    {
        private readonly IClock _clock;
        private ViewModelRequestRecord _lastViewModelRequest;

        public ViewModelRequestBroker(IClock clock)
        {
            _clock = clock;
        }

        /// <summary>
        /// Prevents showing the same viewmodel request multiple times in a 500ms window
        /// </summary>
        public void ShowViewModel(MvxViewModelRequest request, Action<MvxViewModelRequest> body)
        {
            if (request == null || !allowViewModelRequest(request))
                return;

            // The request is recorded before body runs, so the same request issued from inside
            // body already counts as a repeat.
            _lastViewModelRequest = new ViewModelRequestRecord(request, _clock.UtcTimeNow);

            body(request);
        }

        private bool allowViewModelRequest(MvxViewModelRequest request)
        {
            if (_lastViewModelRequest == null)
                return true;

            var timePassed = _clock.UtcTimeNow.Subtract(_lastViewModelRequest.TimeRequested);

            // Example: a request shown at t=0 blocks an identical one at t=300 ms. Because
            // blocking does not refresh the time, another identical one at t=500 ms passes.
            if (timePassed.TotalMilliseconds >= 500)
                return true;

            // A difference in type, parameters or presentation values lets the request through at
            // once and makes it the new record.
            return request.ViewModelType != _lastViewModelRequest.Request.ViewModelType ||
                   !request.ParameterValues.IsEqualTo(_lastViewModelRequest.Request.ParameterValues) ||
                   !request.PresentationValues.IsEqualTo(_lastViewModelRequest.Request.PresentationValues);
        }

        private class ViewModelRequestRecord
        {
            public DateTime TimeRequested { get; }
            public MvxViewModelRequest Request { get; }

            public ViewModelRequestRecord(MvxViewModelRequest request, DateTime timeRequested)
            {
                Request = request;
                TimeRequested = timeRequested;
            }
        }
    }
}
