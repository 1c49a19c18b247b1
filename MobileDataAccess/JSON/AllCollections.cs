/*
 * Json.NET shapes: VersionApp is an app version, and AllCollections holds the four request lists
 * that CallGetAll reads from a single response.
 */
using System;
using Newtonsoft.Json;

namespace MobileDataAccess.JSON
{
    public class VersionApp
    {
        /// <summary>
        /// Login never sets this, so the default DateTime value is what gets sent.
        /// </summary>
        public System.DateTime ReleaseDate { get; set; }
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }
        public int Revision { get; set; }
    }
    public class AllCollections
    {
        public FurloughCollections Furlough { get; set; }
        public TravelOrderCollections TravelOrder { get; set; }
        public P04RequirementCollections P04Requirement { get; set; }
        public P04InternalCollections P04Internal { get; set; }
    }
}
