/*
 * Describes help topics and their detail sections for data binding. A HelpTopic holds a name,
 * content and a collection of HelpTopicDetail items, and each detail has a heading, body text and
 * an image string. Every property raises PropertyChanged only when its value changes. Both types
 * treat objects with the same Id as equal.
 */
using Ixviro.Common;
using System.Collections.ObjectModel;

namespace Ixviro.Models
{
    public class HelpTopic : BindableBase
    {
        private int _Id;
        private string _Name;
        private string _Content;
        /// <summary>
        /// Starts null, since no constructor here creates the collection, so code that builds a
        /// topic must assign it.
        /// </summary>
        private ObservableCollection<HelpTopicDetail> _HelpTopicDetails;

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

        public ObservableCollection<HelpTopicDetail> HelpTopicDetails
        {
            get { return _HelpTopicDetails; }
            set
            {
                // This is a reference comparison. Replacing the collection notifies, but adding
                // items to the same collection does not raise this property; the collection's own
                // change events cover that.
                if (_HelpTopicDetails != value)
                {
                    _HelpTopicDetails = value;
                    OnPropertyChanged(nameof(HelpTopicDetails));
                }
            }
        }



        public override bool Equals(object obj)
        {
            var l_Temp = obj as HelpTopic;
            // Equality depends on Id alone, so two unsaved topics that both have Id 0 compare
            // equal.
            if (l_Temp != null)
                return this.Id == l_Temp.Id;
            return base.Equals(obj);
        }
    }


    public class HelpTopicDetail : BindableBase
    {
        private int _Id;
        private string _Heading;
        private string _ContentText;
        private string _ContentImage;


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

        public string Heading
        {
            get { return _Heading; }
            set
            {
                if (_Heading != value)
                {
                    _Heading = value;
                    OnPropertyChanged(nameof(Heading));
                }
            }
        }

        public string ContentText
        {
            get { return _ContentText; }
            set
            {
                if (_ContentText != value)
                {
                    _ContentText = value;
                    OnPropertyChanged(nameof(ContentText));
                }
            }
        }

        public string ContentImage
        {
            get { return _ContentImage; }
            set
            {
                if (_ContentImage != value)
                {
                    _ContentImage = value;
                    OnPropertyChanged(nameof(ContentImage));
                }
            }
        }



        public override bool Equals(object obj)
        {
            // Two unsaved details that both have Id 0 compare equal under this rule. This affects
            // lookups such as Contains or IndexOf in a list of new details.
            var l_Temp = obj as HelpTopicDetail;
            if (l_Temp != null)
                return this.Id == l_Temp.Id;
            return base.Equals(obj);
        }
    }
}
