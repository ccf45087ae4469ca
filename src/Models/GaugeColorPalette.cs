/*
 * Defines a named color choice with an Id, a display Name and a Code string, each raising a change
 * notice when it changes, and Get supplies the fixed list of eleven choices.
 */
using Ixviro.Common;
using System.Collections.ObjectModel;

namespace Ixviro.Models
{
    public class GaugeColorPalette : BindableBase
    {
        private int _Id;
        private string _Name;
        private string _Code;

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

        /// <summary>
        /// Builds a new collection on each call, so callers never share instances. Ids run 0 to 10
        /// in list order, so each Id equals its index. Codes are #RRGGBB except Transparent, whose
        /// #00FFFFFF has a zero alpha byte; these match the string forms ControlState stores.
        /// </summary>
        public static ObservableCollection<GaugeColorPalette> Get()
        {
            return new ObservableCollection<GaugeColorPalette>()
            {
                new GaugeColorPalette() {Id = 0,Name= "Transparent", Code="#00FFFFFF" },
                new GaugeColorPalette() {Id = 1,Name= "Red", Code="#FF0000" },
                new GaugeColorPalette() {Id = 2,Name= "Blue", Code="#0000FF" },
                new GaugeColorPalette() {Id = 3,Name= "Yellow", Code="#FFFF00" },
                new GaugeColorPalette() {Id = 4,Name= "Green", Code="#0A7011" },
                new GaugeColorPalette() {Id = 5, Name= "Black", Code="#000000" },
                new GaugeColorPalette() {Id = 6,Name= "White", Code="#FFFFFF" },
                new GaugeColorPalette() {Id = 7,Name= "Grey", Code="#9F9F9F" },
                new GaugeColorPalette() {Id = 8,Name= "Orange", Code="#FF7F00" },
                new GaugeColorPalette() {Id = 9,Name= "Pink", Code="#FF00FF" },
                new GaugeColorPalette() {Id = 10, Name="Purple", Code="#7F00FF" }
            };
        }

        /// <summary>
        /// Returns Name, so a list showing these objects without a template displays, for example,
        /// Red.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
