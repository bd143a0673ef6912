/*
 * Serializable holder whose only field is a username string.
 */
using System;
namespace CaldeZa
{
    [Serializable]
    public class Me
    {
        public string username;
    }
}
