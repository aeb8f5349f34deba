/*
 * Carries a login form's user name, password and remember-me choice.
 */
using SQLite;

namespace CyreRo.ServiceModels
{
    public class LoginModel
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public bool RememberMe { get; set; }
    }
}
