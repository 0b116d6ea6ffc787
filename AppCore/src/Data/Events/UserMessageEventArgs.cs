/*
 * Event arguments that carry a single integer Id, set in the constructor and read-only afterwards.
 */
using System;

namespace AppCore.Data.Events
{
    public class UserMessageEventArgs : EventArgs
    {
        public int Id { get; private set; }
     
        public UserMessageEventArgs(int id)
        {
            Id = id;
        }
    }
}
