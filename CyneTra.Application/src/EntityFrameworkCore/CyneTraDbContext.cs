using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Reflection;
using CyneTra.Core.Risk;
using CyneTra.Core.Survey;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace CyneTra.EntityFrameworkCore
{
    /// <summary>
    /// The project database (CyneTraDB.db in the project folder, SQLite): risk results, pipe
    /// inspections and their conditions.
    /// </summary>
    public class CyneTraDbContext : DbContext
    {
        private readonly string m_sConnectionString;

        public DbSet<RiskResult> RiskResults { get; set; }
        public DbSet<Inspection> Inspections { get; set; }
        public DbSet<Condition> Conditions { get; set; }

        public CyneTraDbContext(string sConnectionString)
        {
            m_sConnectionString = sConnectionString;
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The project paths are written with backslashes; SQLite takes the file name as it is.
            var pBuilder = new SqliteConnectionStringBuilder(m_sConnectionString);
            pBuilder.DataSource = pBuilder.DataSource.Replace('\\', Path.DirectorySeparatorChar);
            optionsBuilder.UseSqlite(pBuilder.ToString());
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Nullable annotations would make every string column required; only [Required] is.
            foreach (var pProperty in modelBuilder.Model.GetEntityTypes().SelectMany(p => p.GetProperties()))
                if (pProperty.ClrType == typeof(string) && pProperty.PropertyInfo?.GetCustomAttribute<RequiredAttribute>() == null)
                    pProperty.IsNullable = true;
        }

        /// <summary>Creates the database and its tables when they don't exist yet.</summary>
        public void Create()
        {
            Database.EnsureCreated();
        }
    }
}
