/*
 * Plain holder for a session token together with an email and password.
 */
namespace FenvaTix.Base.Student.Session
{
    public class Credentials
    {
        public string Token { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
    }
}
