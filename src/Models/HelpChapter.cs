/*
 * Holds one help chapter, with an Id, a name and content text. It raises PropertyChanged for a
 * property only when that property's value actually changes. Two chapters are equal when their Ids
 * match, whatever their name or content; any other object goes to the base comparison.
 */
using Ixviro.Common;

namespace Ixviro.Models
{
    public class HelpChapter : BindableBase
    {
        private int _Id;
        private string _Name;
        private string _Content;

        public int Id
        {
            get { return _Id; }
            set
            {
                // The comparison before assigning skips the notification when the same value is
                // set again.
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

        public string Content
        {
            get { return _Content; }
            set
            {
                if (_Content != value)
                {
                    _Content = value;
                    OnPropertyChanged(nameof(Content));
                }
            }
        }



        public override bool Equals(object obj)
        {
            var l_Temp = obj as HelpChapter;
            if (l_Temp != null)
                return this.Id == l_Temp.Id;
            return base.Equals(obj);
        }
    }
}
