using System;

namespace DG.Exceptions
{
    /// <summary>
    /// The user must change the password before signing in.
    /// </summary>
    public class UserPasswordChangeRequiredException : ApplicationException
    {
        public UserPasswordChangeRequiredException(string message) : base(message)
        {
        }
    }
}
