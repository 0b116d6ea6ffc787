/*
 * Contract for registering one focus action to run when any given command finishes.
 */
using System;
using System.Windows.Input;

namespace AppCore
{
    public interface IAdaFocusSetter : IDisposable
    {
        void AddFocusCommand(Action<int> action, params ICommand[] commands);
    }
}
