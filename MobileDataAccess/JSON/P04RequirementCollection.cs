/*
 * P04Requirement records read by CallGetP04Requirement. Both records and their item lines are
 * structs, and Items has no initial value, so it is null when the reply omits it.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MobileDataAccess.JSON
{
    [Serializable()]
    public struct P04Requirement {
        public string ID;
        public string CreatedTime;
        public string Name;
        public string nameConsumer;
        public string DocNum;
        public string RequirementType;
        public string COType;
        public string COCislo;
        public string COName;
        public string CONote;
        public string RequirementAmount;
        public string RequirementCurrency;
        /// <summary>
        /// Json.NET binds by field name, ignoring case, so this spelling must match the reply's
        /// key; renaming the field loses the value.
        /// </summary>
        public int RquirementItems;
        public IList<P04RequirementItem> Items;
    }


    [Serializable()]
    public struct P04RequirementItem
    {
        public string Id;
        public string Name;
        public string KSMCode;
        public string Detail;
        public string Amount;
        public string MJ;
        public string Price;
        public string Currency;
    }

    [Serializable()]
    public class P04RequirementCollections
    {
        [JsonProperty("Items")]
        public IList<P04Requirement> Items;
    }
}
