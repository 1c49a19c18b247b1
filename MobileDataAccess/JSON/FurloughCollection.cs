/*
 * Furlough list read by CallGetFurlough. Furlough is a struct, so an element taken from Items is a
 * copy, and edits must be written back.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MobileDataAccess.JSON
{
    [Serializable()]
    public struct Furlough
    {
        public string ID;
        /// <summary>
        /// Typed as object, so Json.NET leaves a JSON object or array here as a JToken.
        /// </summary>
        public object Depart;
        public string DepartCis;
        public string End;
        public string Name;
        public string Date;
        public double Days;
        public string Place;
        public string SapCis;
        public string Start;
    }
    [Serializable()]
    public class FurloughCollections
    {
        [JsonProperty("Items")]
        public IList<Furlough> Items;
    }
}
