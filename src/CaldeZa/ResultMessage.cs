/*
 * Generic serializable envelope carrying a status, a code, a message and a payload typed T.
 */
using System;
namespace CaldeZa
{
    [Serializable]
    public class ResultMessage<T>
    {
        public int status;
        public int code;
        public string message;
        public T data;
    }
}
