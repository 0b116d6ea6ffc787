/*
 * Adapts a parameterless action to ValidatedCommand<object>, discarding the command parameter and
 * passing validation, error and can-execute handlers to the base.
 */
using System;
using AppCore.Data.Entities;

namespace AppCore.Commands
{
    public class ValidatedCommand : ValidatedCommand<object>
    {
        public ValidatedCommand(Action execute, Func<CommandValidationResult> validate, Action<UserMessagePayload> onError, Func<bool> canExecute = null)
            : base(_ => execute(), validate, onError, canExecute)
        {
        }
    }
}
