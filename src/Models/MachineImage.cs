/*
 * Keeps a machine's front picture as raw bytes for storage and also offers it as a drawing Image,
 * raising change notifications through the inherited BindableBase helper so bound views refresh.
 */
using Ixviro.Common;
using System.Drawing;

using System.ComponentModel.DataAnnotations.Schema;

using System.ComponentModel.DataAnnotations;

namespace Ixviro.Models
{
    public class MachineImage : BindableBase
    {
        private int _Id;
        private byte[] _FrontImage;

        public int Id
        {
            get { return _Id; }
            set
            {
                // Assigning the same value raises no notification.
                if (_Id != value)
                {
                    _Id = value;
                    OnPropertyChanged(nameof(Id));
                }
            }
        }


        [MaxLength]
        public byte[] FrontImage
        {
            get { return _FrontImage; }
            set
            {
                // Arrays compare by reference, so a new array holding identical bytes still
                // notifies; the derived FrontImageImage is notified too, because it changes with
                // these bytes.
                if (_FrontImage != value)
                {
                    _FrontImage = value;
                    OnPropertyChanged(nameof(FrontImage)); OnPropertyChanged(nameof(FrontImageImage));
                }
            }
        }

        /// <summary>
        /// Not stored as a column, and each read converts the current bytes again.
        /// </summary>
        [NotMapped]
        public Image FrontImageImage
        {
            get { return Globals.ByteArrayToImage(FrontImage); }
        }
    }
}
