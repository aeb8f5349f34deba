/*
 * Stores a user's name, password and last login time in a SQLite table with an auto-incremented
 * key.
 */
using SQLite;

namespace CyreRo.ServiceModels
{
    public class UserDetail
    {
        [PrimaryKey, AutoIncrement]
        public long Id { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public long LastLoggedinTime { get; set; }

    }
}
