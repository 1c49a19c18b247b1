/*
 * P04Internal records read by CallGetP04Internal, each with its own item lines. These are classes,
 * not structs like the other record types, so editing an element read from a list changes the
 * object that list holds.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MobileDataAccess.JSON
{
    [Serializable()]
    public class P04Internal
    {
        public string ID;
        public string AgreeNum;
        public string DocNum;

        public string Name;

        public string ParKSM;
        public string Subject;
        public string COCislo;
        public string CONote;
        public string COType;
        public string Amount;
        public string Currency;

        /// <summary>
        /// Comes from the server; nothing here keeps it equal to Items.Count.
        /// </summary>
        public int ItemsNum;
        /// <summary>
        /// Starts empty, so a reply without an Items key still leaves a usable list; an explicit
        /// JSON null replaces it with null.
        /// </summary>
        public IList<P04InternalItem> Items = new List<P04InternalItem>();
    }
    [Serializable()]
    public class P04InternalCollections
    {
        [JsonProperty("Items")]
        public IList<P04Internal> Items;

    }

    [Serializable()]
    public class P04InternalItem
    {
        public string Id;
        public string Name;
        public string Detail;
        public string Amount;
        public string Total;

        public string MJ;
        public string Currency;
        public string COType;
        public string COName;
        public string COCislo;
    }
}
