/*
 * Accepts a message when the part of its username before the first colon equals this credential's
 * username.
 */
using System;
using DraraNor.Stun;

namespace DraraNor.Ice
{
    public class IceCredentials : DraraNor.Stun.ShortTermCredentials
    {
        public IceCredentials(string username, string password) : base(username, password)
        {

        }

        override public bool ValidateMessageCredentials(Message m)
        {
            // For "abc:xyz" the compared part is "abc"; a username without a colon is compared
            // whole.
            String receivedUsername = m.GetUsername().value.Split(':')[0];
            if (receivedUsername == username.value) return true;
            else return false;
        }
    }
}
