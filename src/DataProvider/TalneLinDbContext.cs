/*
 * Entity Framework Core context exposing the User and MeshcalManagement tables. The database
 * provider and connection arrive through the options passed in by the caller.
 */
using TalneLin.Models;
using Microsoft.EntityFrameworkCore;

namespace TalneLin.APIs.DataProvider
{
    public class TalneLinDbContext : DbContext
    {
        public TalneLinDbContext(DbContextOptions<TalneLinDbContext> options) : base(options)
        {
        }

        public DbSet<User> User { get; set; }
        public DbSet<MeshcalManagement> MeshcalManagement { get; set; }
    }
}
