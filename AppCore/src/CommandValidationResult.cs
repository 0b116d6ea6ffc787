/*
 * Carries the outcome of validating a command: a validity flag and, on failure, a user message
 * payload, created only through the static factories.
 */
using AppCore.Data.Entities;
using System;

namespace AppCore
{
    public class CommandValidationResult
    {
        public bool IsValid { get; private set; }

        public UserMessagePayload ErrorPayload { get; set; }

        /// <summary>
        /// Private so instances can only come from the Success and Failure factories below.
        /// </summary>
        private CommandValidationResult()
        {
        }

        public static CommandValidationResult Success()
        {
            return new CommandValidationResult { IsValid = true };
        }

        public static CommandValidationResult Failure(string errorMessage, Action<int> onError = null)
        {
            return new CommandValidationResult { IsValid = false, ErrorPayload = new UserMessagePayload(errorMessage, onError) };
        }

        public static CommandValidationResult Failure(UserMessagePayload errorPayload)
        {
            return new CommandValidationResult { IsValid = false, ErrorPayload = errorPayload };
        }

        /// <summary>
        /// Builds a new payload from another result's payload plus an optional callback, so a null
        /// result throws when its ErrorPayload is read.
        /// </summary>
        public static CommandValidationResult Failure(CommandValidationResult result, Action<int> onError = null)
        {
            return new CommandValidationResult { IsValid = false, ErrorPayload = new UserMessagePayload(result.ErrorPayload, onError) };
        }
    }
}
