/*
 * Reply to the Set calls: a list of statuses, each with an Id, a success flag and a message.
 */
using System;
using System.Collections.Generic;

namespace MobileDataAccess.JSON
{
    [Serializable()]
    public class JSONReturnSetStatus
    {
        public string Id;
        public bool Status;
        public string Message;
    }

    public class JSONReturnSetCollections
    {
        public IList<JSONReturnSetStatus> Items;
    }
}
