/*
 * Result of handling a URL, either a navigation request to show or a no-op; the private
 * constructor forces creation through the two factories.
 */
using MvvmCross.Core.ViewModels;

namespace AppCore.Services
{
    public class UrlActionResult
    {
        public MvxViewModelRequest Request { get; set; }
        public bool Navigate { get; private set; }

        private UrlActionResult()
        {
        }

        public static UrlActionResult NavigateOp(MvxViewModelRequest request)
        {
            return new UrlActionResult { Request = request, Navigate = true };
        }

        public static UrlActionResult NoOp()
        {
            return new UrlActionResult { Navigate = false };
        }
    }
}
