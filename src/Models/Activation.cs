/*
 * Holds one activation code and reads and writes itself through a new SqlServerCeContext on every
 * call. Get loads all rows. Insert adds this instance. Update and Delete first look the row up by
 * Id, so they need an Id that already exists in the store. ValidateActivation counts rows with the
 * same trimmed code and returns either a message or an empty string, treating Id 0 as a record not
 * yet saved.
 */
using Ixviro.Common;
using Ixviro.DataContext;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Ixviro.Models
{
    public class Activation : BindableBase
    {
        private int _Id;
        private string _Code;
        private DateTime _CreationDate;

        public Activation()
        {

        }

        public int Id
        {
            get { return _Id; }
            set
            {
                // The setter raises PropertyChanged only when the value really changes, so
                // assigning the same Id again sends no notification.
                if (_Id != value)
                {
                    _Id = value;
                    OnPropertyChanged(nameof(Id));
                }
            }
        }

        public string Code
        {
            get { return _Code; }
            set
            {
                if (_Code != value)
                {
                    _Code = value;
                    OnPropertyChanged(nameof(Code));
                }
            }
        }

        public DateTime CreationDate
        {
            get { return _CreationDate; }
            set
            {
                if (_CreationDate != value)
                {
                    _CreationDate = value;
                    OnPropertyChanged(nameof(CreationDate));
                }
            }
        }

        public static ObservableCollection<Activation> Get()

        {
            using (var db = new SqlServerCeContext())
            {
                var query = db.Activations;
                // ToList runs the query while the context is still open, so the returned
                // collection holds loaded objects that outlive the using block.
                var data = query.ToList().ToObservableCollection();
                return data;
            }
        }

        public void Insert()
        {
            using (var db = new SqlServerCeContext())
            {
                db.Activations.Add(this);
                db.SaveChanges();
            }
        }

        public void Update()
        {

            using (var db = new SqlServerCeContext())
            {
                var l_Activation = db.Activations.Find(Id);
                // Copies this instance's scalar values onto the tracked row found by Id, then
                // saves them.
                db.Entry(l_Activation).CurrentValues.SetValues(this);
                db.SaveChanges();
            }
        }

        public void Delete()
        {

            using (var db = new SqlServerCeContext())
            {
                var l_Activation = db.Activations.Find(Id);
                db.Activations.Remove(l_Activation);
                db.SaveChanges();
            }
        }

        public string ValidateActivation()
        {
            string l_Message = "";
            using (var db = new SqlServerCeContext())
            {
                // Codes are compared after trimming, so " ABC" and "ABC" count as the same code.
                var data = db.Activations.Where(x => x.Code.Trim() == Code.Trim());
                var l_Count = data.Count();
                // A new record (Id 0) is not stored yet, so any match is a duplicate. A saved
                // record matches its own row, so only a count above one means another row shares
                // its code. Example: editing Id 5 with code "X", where only row 5 has "X", gives a
                // count of 1 and no message.
                if (Id == 0)
                {
                    if (l_Count > 0)
                        l_Message += "Activation code already exists with this name";
                }
                else
                {
                    if (l_Count > 1)
                        l_Message += "Activation code already exists with this name";
                }
            }
            return l_Message;
        }

        public override string ToString()
        {
            return Code;
        }

        public override bool Equals(object obj)
        {
            // Two activations are equal when their Ids match, even if their codes differ; any
            // other object goes to the base comparison.
            var l_Temp = obj as Activation;
            if (l_Temp != null)
                return this.Id == l_Temp.Id;
            return base.Equals(obj);
        }

        public Activation DeepCopy()
        {
            // Makes a copy through the JSON Clone helper, so edits to the copy leave this instance
            // unchanged.
            return JsonSerializeClass.DeepCopy.Clone<Activation>(this);
        }
    }
}
