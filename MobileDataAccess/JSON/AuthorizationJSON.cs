/*
 * Login reply as Json.NET fills it by field name; Login returns it without checking Status or
 * Message.
 */
namespace MobileDataAccess.JSON
{
    public class AuthorizationJSON
    {
        public string Token;
        public string FirstName;
        public string LastName;
        public string SAPId;        
        public string Login;
        public string Message;
        public bool Status;
    }
}
