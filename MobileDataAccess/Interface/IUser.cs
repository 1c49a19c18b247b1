/*
 * The signed-in user as MobileAPIService sees it; of these members, only Token is read, and it
 * goes into each request path after login.
 */
namespace MobileDataAccess.Interface
{
    public interface IUser
    {
        string FirstName { get; }
        string LastName { get; }
        string UID { get; }
        int SapId { get; }
        bool Logged { get; }
        string Token { get; }
    }
}
