/*
 * Describes the outcome of an operation as an info or error message or an exception, with a result
 * code and an optional callback. Private constructors force creation through the static factories,
 * which fill in ViewModelBase's NoError or GeneralError code when no code is given.
 */
using System;
using AppCore.ViewModels.Base;

namespace AppCore {
    public class OperationResult {
        /// <summary>
        /// True for non-blank text or any exception; NoMessage supplies empty text and no
        /// exception, so this is false for it.
        /// </summary>
        public bool DisplayMessage => !string.IsNullOrWhiteSpace(Message) || Exception != null;

        public string Message { get; }

        public int ResultCode { get; }

        public Action AfterClose { get; }

        public bool IsError { get; }

        public Exception Exception { get; }

        /// <summary>
        /// IsError comes from the caller: the ShowInfo overloads pass false and the string
        /// ShowError overloads pass true.
        /// </summary>
        private OperationResult(string message, bool isError, int resultCode, Action afterClose = null) {
            Message = message;
            ResultCode = resultCode;
            AfterClose = afterClose;
            IsError = isError;
        }

        /// <summary>
        /// Exception results are always errors and leave Message null.
        /// </summary>
        private OperationResult(Exception exception, int resultCode, Action afterClose = null) {
            Exception = exception;
            AfterClose = afterClose;
            IsError = true;
            ResultCode = resultCode;
        }

        public static OperationResult ShowInfo(string message, Action afterClose = null) => ShowInfo(message, ViewModelBase.NoError,
            afterClose);

        public static OperationResult ShowInfo(string message, int resultCode, Action afterClose = null)
            => new OperationResult(message, false, resultCode, afterClose);

        public static OperationResult ShowError(string message, Action afterClose = null) => ShowError(message,
            ViewModelBase.GeneralError, afterClose);

        public static OperationResult ShowError(string message, int resultCode, Action afterClose = null)
            => new OperationResult(message, true, resultCode, afterClose);

        public static OperationResult ShowError(Exception exception, Action afterClose = null) => ShowError(exception,
            ViewModelBase.GeneralError, afterClose);

        public static OperationResult ShowError(Exception exception, int resultCode, Action afterClose = null)
            => new OperationResult(exception, resultCode, afterClose);

        public static OperationResult NoMessage() => new OperationResult(string.Empty, false, ViewModelBase.NoError);
    }
}
