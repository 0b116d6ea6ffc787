/*
 * An exception type that only passes its message through to Exception.
 */
using System;

namespace AppCore.Data.Exceptions
{
    public class UserFacingException : Exception
    {
        public UserFacingException(string message)
            : base(message)
        {
        }
    }
}
