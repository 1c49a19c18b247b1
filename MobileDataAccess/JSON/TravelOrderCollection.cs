/*
 * Travel order records read by CallGetTravelOrder, each with its trip rows. Order totals are
 * doubles, while each row's money fields are strings, so summing rows needs parsing and a chosen
 * culture.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MobileDataAccess.JSON
{
    [Serializable()]
    public struct TravelOrder
    {
        public string Id;
        public string Name;
        public string SAPCis;
        /// <summary>
        /// Typed as object, so Json.NET leaves a JSON object or array here as a JToken.
        /// </summary>
        public Object Depart;
        public string DepartCis;
        public string Residence;
        public string Workplace;
        public string From;
        public string To;
        public string EndTo;
        public string Purpose;
        public string Start;
        public string StartTime;
        public string End;
        public string EndTime;
        public string Activity;
        /// <summary>
        /// Null when the reply omits Rows, since no default list is set.
        /// </summary>
        public IList<TravelOrderRow> Rows;
        public double TotalFare;
        public double TotalLodging;
        public double TotalCatering;
        public double TotalCosts;
        public double Total;
        public double NumberOfMealsProvides;
    }
    [Serializable()]
    public class TravelOrderCollections
    {
        [JsonProperty("Items")]
        public IList<TravelOrder> Items;
    }

    [Serializable()]
    
    public struct TravelOrderRow
    {
        public string DateStart;
        public string DateEnd;
        public string PlaceStart;
        public string PlaceEnd;
        public string Fare;
        public string Lodging;
        public string Costs;
        public string Total;
    }
}
