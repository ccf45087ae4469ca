/*
 * A bindable plant entity that also persists itself: each data method opens its own
 * SqlServerCeContext, does one query or save, and disposes it, so plants returned by Get are no
 * longer tracked by any context. Get eagerly loads each plant's machines and their gauge records
 * so they can be used after the context closes. Equality depends on Id alone.
 */
using Ixviro.Common;
using Ixviro.DataContext;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;

namespace Ixviro.Models
{
    public class Plant : BindableBase
    {
        private int _Id;
        private string _Name;
        private ObservableCollection<Machine> _Machines;
        public Plant()
        {
        }

        public int Id
        {
            get { return _Id; }
            set
            {
                // The setters raise change notifications only when the value differs, so assigning
                // the same value does not refresh bindings.
                if (_Id != value)
                {
                    _Id = value;
                    OnPropertyChanged(nameof(Id));
                }
            }
        }

        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public ObservableCollection<Machine> Machines
        {
            get
            {
                return _Machines;
            }
            set
            {
                if (_Machines != value)
                {
                    _Machines = value;
                    OnPropertyChanged(nameof(Machines));
                }

            }
        }

        public static ObservableCollection<Plant> Get()
        {
            using (var db = new SqlServerCeContext())
            {
                IQueryable<Plant> plants = db.Plants;
                plants = plants.Include(x => x.Machines);
                // This string path reaches the second level, each machine's GaugeRecords; without
                // it those collections would not be loaded before the context is disposed.
                plants = plants.Include("Machines.GaugeRecords");
                var items = plants.ToList().ToObservableCollection();
                foreach (var item in items)
                {
                    foreach (var machine in item.Machines)
                    {
                        // Runs in memory after ToList and replaces each machine's records with a
                        // new collection sorted newest first by CreationTime.
                        machine.GaugeRecords = machine.GaugeRecords.OrderByDescending(x => x.CreationTime).ToList().ToObservableCollection();
                    }
                }
                return items;
            }
        }
        public void Insert()
        {
            using (var db = new SqlServerCeContext())
            {
                db.Plants.Add(this);
                db.SaveChanges();
            }
        }

        public void Update()
        {
            using (var db = new SqlServerCeContext())
            {
                // Find loads the stored row by Id, and SetValues copies this instance's scalar
                // properties onto it; the Machines collection is not part of that copy.
                Plant dbEntry = db.Plants.Find(Id);
                db.Entry(dbEntry).CurrentValues.SetValues(this);
                db.SaveChanges();
            }
        }
        public void Delete()
        {
            using (var db = new SqlServerCeContext())
            {
                // The tracked entity found by Id is removed rather than this instance, which no
                // context is tracking.
                Plant dbEntry = db.Plants.Find(Id);
                db.Plants.Remove(dbEntry);
                db.SaveChanges();
            }
        }

        public string ValidatePlant()
        {
            string message = "";
            using (var db = new SqlServerCeContext())
            {
                IQueryable<Plant> data = db.Plants;
                // This plant's own row is excluded, so keeping an unchanged name on update is not
                // a duplicate; names are compared trimmed, so "Line A " matches "Line A". An empty
                // returned message means no duplicate was found.
                data = data.Where(x => x.Id != Id && x.Name.Trim() == Name.Trim());
                var dataCount = data.Count();
                if (Id == 0)
                {
                    if (dataCount > 0)
                    {
                        message += "Plant already exists with this name";
                    }
                }
                else
                {
                    if (dataCount > 0)
                    {
                        message += "Plant already exists with this name";
                    }

                }
            }
            return message;
        }

        public override string ToString()
        {
            return Name;
        }
        public override bool Equals(object obj)
        {
            if (obj is Plant item)
            {
                return Id == item.Id;
            }
            else
                return base.Equals(obj);
        }
        public Plant DeepCopy()
        {
            return JsonSerializeClass.DeepCopy.Clone(this);
        }
    }
}
