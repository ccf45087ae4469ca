/*
 * Supplies a help screen with a fixed list of chapters, each pointing at an XPS file in a HelpDocs
 * folder beside the executable, and exposes the selected chapter's pages for display. The
 * constructor fills the list and selects the first chapter. Changing the selection also raises a
 * notification for SelectedHelpDocument, so a bound viewer reads that getter again and it opens
 * the chosen file.
 */
using Ixviro.Common;
using Ixviro.Models;
using System.Collections.ObjectModel;
using System.Linq;

namespace Ixviro.ViewModels
{
    public class HelpViewModel : BindableBase
    {
        private ObservableCollection<HelpChapter> _HelpChapters;
        public ObservableCollection<HelpChapter> HelpChapters
        {
            get { return _HelpChapters; }
            set
            {
                if (_HelpChapters != value)
                {
                    _HelpChapters = value;
                    OnPropertyChanged("HelpChapters");
                }
            }
        }

        private HelpChapter _SelectedHelpChapter;
        public HelpChapter SelectedHelpChapter
        {
            get { return _SelectedHelpChapter; }
            set
            {
                if (_SelectedHelpChapter != value)
                {
                    _SelectedHelpChapter = value;
                    OnPropertyChanged("SelectedHelpChapter");
                    // Also raised because SelectedHelpDocument has no setter of its own; without
                    // it a bound viewer would keep showing the previous chapter's pages.
                    OnPropertyChanged("SelectedHelpDocument");
                }
            }
        }

        /// <summary>
        /// Keeps the XPS package behind the last returned sequence open while it is displayed, so
        /// the next read can close it.
        /// </summary>
        private System.IDisposable _SelectedHelpXpsDocument;
        public System.Windows.Documents.FixedDocumentSequence SelectedHelpDocument
        {
            get
            {
                // Each read closes the package opened by the previous read before opening the new
                // one; SelectedHelpChapter must be set before this getter runs.
                _SelectedHelpXpsDocument?.Dispose();
                var document = new System.Windows.Xps.Packaging.XpsDocument(SelectedHelpChapter.Content, System.IO.FileAccess.Read);
                _SelectedHelpXpsDocument = document;
                return document.GetFixedDocumentSequence();
            }
        }

        /// <summary>
        /// Builds a new collection on every read, with Content as a full path, e.g. the Gages
        /// chapter resolves to &lt;executable folder&gt;\HelpDocs\Gages.xps.
        /// </summary>
        private ObservableCollection<HelpChapter> CompleteHelpChapters
        {
            get
            {
                return new ObservableCollection<HelpChapter>
                {
                    new HelpChapter{Id=1,Name="Dashboard", Content=System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath)+"\\HelpDocs\\Dashboard.xps"},
                    new HelpChapter{Id=2,Name="Gages", Content=System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath)+"\\HelpDocs\\Gages.xps"},
                    new HelpChapter{Id=3,Name="Measurements", Content=System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath)+"\\HelpDocs\\Measurements.xps"},
                    new HelpChapter{Id=4,Name="Settings", Content=System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath)+"\\HelpDocs\\Settings.xps"},
                    new HelpChapter{Id=5,Name="Recording Log", Content=System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath)+"\\HelpDocs\\RecordingLog.xps"},
                };
            }
        }

        public HelpViewModel()
        {
            HelpChapters = CompleteHelpChapters;


            // Picks the first chapter (Dashboard); the setter's notifications then trigger the
            // first document load.
            SelectedHelpChapter = HelpChapters.FirstOrDefault();
        }
    }
}
