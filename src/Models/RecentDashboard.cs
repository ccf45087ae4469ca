/*
 * Describes a dashboard file entry with an Id, path, name, last-opened time and favorite flag,
 * each raising a change notice when it changes. The static Get and the instance Insert, Update and
 * Delete each open their own SqlServerCeContext and dispose it before returning. No entity stays
 * tracked between calls, and objects returned by Get are detached.
 */
using Ixviro.Common;
using Ixviro.DataContext;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Ixviro.Models
{
    public class RecentDashboard : BindableBase
    {
        public RecentDashboard() { }

        private int _Id;
        private string _FilePath;
        private string _FileName;
        private DateTime _LastOpened;
        private bool _IsFavorite;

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
        public string FilePath
        {
            get { return _FilePath; }
            set
            {
                if (_FilePath != value)
                {
                    _FilePath = value;
                    OnPropertyChanged(nameof(FilePath));
                }
            }
        }
        public string FileName
        {
            get { return _FileName; }
            set
            {
                if (_FileName != value)
                {
                    _FileName = value;
                    OnPropertyChanged(nameof(FileName));
                }
            }
        }
        public DateTime LastOpened
        {
            get { return _LastOpened; }
            set
            {
                if (_LastOpened != value)
                {
                    _LastOpened = value;
                    OnPropertyChanged(nameof(LastOpened));
                }
            }
        }
        public bool IsFavorite
        {
            get { return _IsFavorite; }
            set
            {
                if (_IsFavorite != value)
                {
                    _IsFavorite = value;
                    OnPropertyChanged(nameof(IsFavorite));
                }
            }
        }


        public static ObservableCollection<RecentDashboard> Get()
        {
            using (SqlServerCeContext context = new SqlServerCeContext())
            {
                var list = context.RecentDashboards;
                // ToList runs the query while the context is still open; returning the query
                // itself would defer reading until after the using block disposed it.
                return list.ToList().ToObservableCollection();
            }
        }
        public void Insert()
        {
            using (SqlServerCeContext context = new SqlServerCeContext())
            {
                context.RecentDashboards.Add(this);
                context.SaveChanges();
            }
        }
        public void Update()
        {
            using (SqlServerCeContext context = new SqlServerCeContext())
            {
                // Find loads the stored row by Id, SetValues copies this object's matching
                // property values onto it, and SaveChanges writes what differs. When no row has
                // this Id, Find returns null and the next call fails.
                var record = context.RecentDashboards.Find(Id);
                context.Entry(record).CurrentValues.SetValues(this);
                context.SaveChanges();
            }
        }
        public void Delete()
        {
            using (SqlServerCeContext context = new SqlServerCeContext())
            {
                // The row is fetched by Id in this new context before Remove, because this
                // instance is not tracked by it.
                var record = context.RecentDashboards.Find(Id);
                context.RecentDashboards.Remove(record);
                context.SaveChanges();
            }
        }

        public override string ToString()
        {
            return FileName;
        }
        /// <summary>
        /// Two RecentDashboard objects are equal when their Ids match, whatever their paths, so two
        /// entries that both still hold Id 0 compare equal. Anything else goes to base.Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            var value = obj as RecentDashboard;
            if (value != null)
                return (Id == value.Id);

            return base.Equals(obj);
        }
        public RecentDashboard DeepCopy()
        {
            return JsonSerializeClass.DeepCopy.Clone(this);
        }
    }
}
