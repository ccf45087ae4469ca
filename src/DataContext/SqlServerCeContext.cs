/*
 * Entity Framework DbContext that opens the connection string or database named "Ixviro" and
 * exposes one table set per model type listed below.
 */
using Ixviro.Models;
using System.Data.Entity;

namespace Ixviro.DataContext
{
    public class SqlServerCeContext : DbContext
    {
        public SqlServerCeContext() : base("Ixviro")
        {
        }

        public DbSet<Gauge> Gauges { get; set; }
        public DbSet<RecentDashboard> RecentDashboards { get; set; }
        public DbSet<Activation> Activations { get; set; }
        public DbSet<GaugeRecord> GaugeRecords { get; set; }
        public DbSet<Machine> Machines { get; set; }
        public DbSet<Plant> Plants { get; set; }
        public DbSet<Settings> Settings { get; set; }
    }
}
