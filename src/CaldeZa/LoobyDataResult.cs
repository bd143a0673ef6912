/*
 * Serializable holder pairing a domain and port with a token and a long expiredTime.
 */
using System;
namespace CaldeZa
{
    [Serializable]
    public class LoobyDataResult
    {
        public string domain;
        public int port;
        public string token;
        public long expiredTime;
    }
}
