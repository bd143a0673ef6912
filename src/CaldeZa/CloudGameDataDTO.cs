/*
 * Serializable data holders: a collection wraps an array of results, each carrying identifier and
 * status strings.
 */
using System;
namespace CaldeZa
{
    [Serializable]
    public class CloudGameDataCollection
    {
        public CloudGameDataResult[] datas;
    }
    [Serializable]
    public class CloudGameDataResult
    {
        public string _id;
        public string gameId;
        public string userId;
        public string status;
    }
}
