/*
 * Request bodies that MobileAPIService serializes: AuthorizationModel for Login, and one decision
 * model for each Set call. Each decision model starts Ids as an empty list, so a body built
 * without ids sends an empty array rather than null.
 */
using MobileDataAccess.JSON;
using System;
using System.Collections.Generic;

namespace MobileDataAccess.Model
{
    public class AuthorizationModel
    {

        public string Login { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Login fills this from System.Version and leaves ReleaseDate unset.
        /// </summary>
        public VersionApp Version { get; set; }
    }
    public class P04IntModel
    {
        public P04IntModel()
        {
            Ids = new List<string>();
        }
        /// <summary>
        /// One Reason and one Decision apply to every Id in the list.
        /// </summary>
        public IList<string> Ids { get; set; }
        public string Reason { get; set; }
        public bool Decision { get; set; }
    }

    public class P04ReqModel
    {
        public P04ReqModel()
        {
            Ids = new List<string>();
        }
        public IList<string> Ids { get; set; }
        public string Reason { get; set; }
        public bool Decision { get; set; }
    }

    public class FurloughModel
    {
        public FurloughModel()
        {
            Ids = new List<string>();
        }
        public IList<string> Ids { get; set; }
        public string Reason { get; set; }
        public bool Decision { get; set; }
    }

    public class TravelOrderModel
    {
        public TravelOrderModel()
        {
            Ids = new List<string>();
        }
        public IList<string>Ids { get; set; }
        public string Reason { get; set; }
        public bool Decision { get; set; }
    }
}
