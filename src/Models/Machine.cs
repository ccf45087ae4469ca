/*
 * Represents a machine that belongs to a plant and owns gauge records, and loads and saves itself
 * through a new SqlServerCeContext on each call. Before writing, Insert and Update move the Plant
 * navigation into PlantId and clear Plant, so only the machine row is written. Get loads each
 * machine with its Plant and GaugeRecords. ValidateMachine looks for another machine in the same
 * plant with the same trimmed name and returns a message, or an empty string when there is none.
 */
using Ixviro.Common;
using Ixviro.DataContext;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Linq;

namespace Ixviro.Models
{
    public class Machine : BindableBase
    {
        private int _Id;
        private string _MachineId;
        private string _Name;
        private ObservableCollection<GaugeRecord> _GaugeRecords;
        private MachineImage _MachineImage;

        public Machine()
        {
            // Every new machine starts with a MachineImage object, so MachineImage is not null on
            // a fresh instance.
            MachineImage = new MachineImage();
        }

        public int Id
        {
            get { return _Id; }
            set
            {
                if (_Id != value)
                {
                    _Id = value;
                    OnPropertyChanged(nameof(Id));
                }
            }
        }

        public string MachineId
        {
            get { return _MachineId; }
            set
            {
                if (_MachineId != value)
                {
                    _MachineId = value;
                    OnPropertyChanged(nameof(MachineId));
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

        /// <summary>
        /// PlantId is the stored key column; Plant is the navigation property joined through it.
        /// </summary>
        [ForeignKey("Plant")]
        public int PlantId { get; set; }

        public Plant Plant { get; set; }

        public ObservableCollection<GaugeRecord> GaugeRecords
        {
            get { return _GaugeRecords; }
            set
            {
                if (_GaugeRecords != value)
                {
                    _GaugeRecords = value;
                    OnPropertyChanged(nameof(GaugeRecords));
                }
            }
        }

        public MachineImage MachineImage
        {
            get { return _MachineImage; }
            set
            {
                if (_MachineImage != value)
                {
                    _MachineImage = value;
                    OnPropertyChanged(nameof(MachineImage));
                }
            }
        }

        public static ObservableCollection<Machine> Get()

        {
            using (var db = new SqlServerCeContext())
            {
                // Plant and GaugeRecords are included eagerly, so they are present on the returned
                // machines after the context is disposed.
                var query = db.Machines.Include(x => x.Plant).Include(x => x.GaugeRecords);
                return query.ToList().ToObservableCollection();
            }
        }


        public void Insert()
        {
            try
            {
                using (var db = new SqlServerCeContext())
                {
                    // Needs Plant to be set. Its Id becomes the key, and Plant is cleared so that
                    // Add does not insert the plant as a new row. Unlike GaugeRecord.Insert, Plant
                    // is not put back afterwards.
                    PlantId = Plant.Id;
                    Plant = null;
                    db.Machines.Add(this);
                    db.SaveChanges();
                }
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException dbEx)
            {
                // Prints each failing entity and each failing property with its message to the
                // console. The same exception is then rethrown to the caller.
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    Console.WriteLine("Entity of type \"{0}\" in state \"{1}\" has the following validation errors:",
                        validationErrors.Entry.Entity.GetType().Name, validationErrors.Entry.State);

                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        Console.WriteLine("- Property: \"{0}\", Error: \"{1}\"",
                            validationError.PropertyName, validationError.ErrorMessage);
                    }
                }
                throw;
            }
        }

        public void Update()
        {
            // A PlantId of 0 means the key was not yet copied from Plant, so it is copied here and
            // Plant is cleared. A nonzero PlantId is written as it stands, even if Plant now
            // refers to another plant.
            if (PlantId == 0)
            {
                PlantId = Plant.Id;
                Plant = null;
            }

            using (var db = new SqlServerCeContext())
            {
                var l_Machine = db.Machines.Find(Id);
                // Copies this instance's scalar properties onto the tracked row; collections and
                // navigations are not written.
                db.Entry(l_Machine).CurrentValues.SetValues(this);
                db.SaveChanges();
            }
        }

        public void Delete()
        {
            using (var db = new SqlServerCeContext())
            {
                var l_Machine = db.Machines.Find(Id);
                db.Machines.Remove(l_Machine);
                db.SaveChanges();
            }
        }

        public string ValidateMachine()
        {
            string l_Message = "";
            using (var db = new SqlServerCeContext())
            {
                var data = db.Machines;
                // Reads Plant.Id, so Plant must be set when validating, and the machine's own row
                // is excluded by Id. Example: renaming machine 3 to " Press " while machine 7 in
                // the same plant is "Press" gives a count of 1 and a message.
                var l_SameNameMachines = data.Where(x => x.Id != Id && x.PlantId == Plant.Id && x.Name.Trim() == Name.Trim()).ToList();
                var l_Count = l_SameNameMachines.Count();
                if (Id == 0)
                {
                    if (l_Count > 0)
                        l_Message += "Machine already exists with this name";
                }
                else
                {
                    if (l_Count > 0)
                        l_Message += "Machine already exists with this name";
                }
            }
            return l_Message;
        }


        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            // Machines are equal when their Ids match, even if their names or plants differ.
            var l_Temp = obj as Machine;
            if (l_Temp != null)
                return this.Id == l_Temp.Id;
            return base.Equals(obj);
        }

        public Machine DeepCopy()
        {
            return JsonSerializeClass.DeepCopy.Clone<Machine>(this);
        }
    }
}
