/*
 * Holds the layout and look of one placed control: position, width, aspect ratio, visibility,
 * font, border, background, padding and corner radius, each raising a change notice through
 * BindableBase when it changes. Height has no storage and is worked out from Width and AspectRatio
 * on every read. For that reason both of those setters raise Height too. Colors are kept as
 * strings, and FontBrush turns FontColor into a WPF brush on demand.
 */
using Ixviro.Common;
using System.Windows.Media;

namespace Ixviro.Models
{
    public class ControlState : BindableBase
    {
        /// <summary>
        /// Defaults are black font and border at thickness 1, a transparent background, padding and
        /// corner radius 2, and border and font both on. Width stays 0, below MinWidth, so Height
        /// reads 0 until a width of at least MinWidth is set.
        /// </summary>
        public ControlState()
        {
            AspectRatio = AspectRatio.OneByOne;
            FontColor = "#000000";
            BorderColor = "#000000";
            // In an eight-digit code the first byte is alpha, so 00 makes this white fully
            // transparent; the palette lists the same code as Transparent.
            Background = "#00FFFFFF";
            BorderThickness = 1;
            CornerRadius = 2;
            Padding = 2;
            HasBorder = true;
            HasFont = true;
        }

        private AspectRatio _AspectRatio;
        private double _Left;
        private double _Top;
        private double _Width;
        private bool _HasFont;
        private bool _HasBorder;
        private string _FontColor;
        private string _BorderColor;
        private double _BorderThickness;
        private string _Background;
        private double _Padding;
        private double _CornerRadius;
        /// <summary>
        /// MinWidth starts at 75 and IsVisible at true through their initializers, before the
        /// constructor body runs.
        /// </summary>
        private double _MinWidth = 75;
        private bool _IsVisible = true;

        public AspectRatio AspectRatio
        {
            get { return _AspectRatio; }
            set
            {
                if (_AspectRatio != value)
                {
                    _AspectRatio = value;
                    OnPropertyChanged(nameof(AspectRatio));
                    OnPropertyChanged(nameof(Height));
                }
            }
        }
        public double Left
        {
            get { return _Left; }
            set
            {
                if (_Left != value)
                {
                    _Left = value;
                    OnPropertyChanged(nameof(Left));
                }
            }
        }
        public double Top
        {
            get { return _Top; }
            set
            {
                if (_Top != value)
                {
                    _Top = value;
                    OnPropertyChanged(nameof(Top));
                }
            }
        }
        public double Width
        {
            get { return _Width; }
            set
            {
                if (_Width != value)
                {
                    // A value below MinWidth is dropped with no notice and no error, keeping the
                    // old width. With MinWidth 75, setting 50 changes nothing while 150 is stored.
                    // Changing MinWidth later does not recheck a stored width.
                    if (value >= MinWidth)
                    {
                        _Width = value;
                        OnPropertyChanged(nameof(Width));
                        OnPropertyChanged(nameof(Height));
                    }
                }
            }
        }
        public double MinWidth
        {
            get { return _MinWidth; }
            set
            {
                if (_MinWidth != value)
                {
                    _MinWidth = value;
                    OnPropertyChanged(nameof(MinWidth));
                }
            }
        }
        public bool IsVisible
        {
            get { return _IsVisible; }
            set
            {
                if (_IsVisible != value)
                {
                    _IsVisible = value;
                    OnPropertyChanged(nameof(IsVisible));
                }
            }
        }
        /// <summary>
        /// Recomputed on each read. Width 300 gives 300 for OneByOne, 150 for TwoByOne and 100 for
        /// ThreeByOne; any other AspectRatio value falls through to Width itself.
        /// </summary>
        public double Height
        {
            get
            {
                switch (AspectRatio)
                {
                    case AspectRatio.OneByOne:
                        return Width / 1;
                    case AspectRatio.TwoByOne:
                        return Width / 2;
                    case AspectRatio.ThreeByOne:
                        return Width / 3;
                }
                return Width;
            }
        }
        public bool HasFont
        {
            get { return _HasFont; }
            set
            {
                if (_HasFont != value)
                {
                    _HasFont = value;
                    OnPropertyChanged(nameof(HasFont));
                }
            }
        }
        public bool HasBorder
        {
            get { return _HasBorder; }
            set
            {
                if (_HasBorder != value)
                {
                    _HasBorder = value;
                    OnPropertyChanged(nameof(HasBorder));
                }
            }
        }
        public string FontColor
        {
            get { return _FontColor; }
            set {
                if (_FontColor != value)
                {
                    _FontColor = value;
                    OnPropertyChanged(nameof(FontColor));
                    OnPropertyChanged(nameof(FontBrush));
                }
            }
        }
        /// <summary>
        /// Builds a new BrushConverter and brush from FontColor on every read, such as #000000 or
        /// an #AARRGGBB code. The FontColor setter raises FontBrush so bindings read it again.
        /// </summary>
        public SolidColorBrush FontBrush
        {
            get
            {
                BrushConverter brushConverter = new BrushConverter();
                return (SolidColorBrush)brushConverter.ConvertFrom(FontColor);
            }
        }
        /// <summary>
        /// Unlike FontColor, BorderColor has no brush property here and is stored and raised as the
        /// string alone.
        /// </summary>
        public string BorderColor
        {
            get { return _BorderColor; }
            set
            {
                if (_BorderColor != value)
                {
                    _BorderColor = value;
                    OnPropertyChanged(nameof(BorderColor));
                }
            }
        }
        public double BorderThickness
        {
            get { return _BorderThickness; }
            set
            {
                if (_BorderThickness != value)
                {
                    _BorderThickness = value;
                    OnPropertyChanged(nameof(BorderThickness));
                }
            }
        }
        public string Background
        {
            get { return _Background; }
            set
            {
                if (_Background != value)
                {
                    _Background = value;
                    OnPropertyChanged(nameof(Background));
                    OnPropertyChanged("BackgroundBrush");
                }
            }
        }
        public double Padding
        {
            get { return _Padding; }
            set
            {
                if (_Padding != value)
                {
                    _Padding = value;
                    OnPropertyChanged(nameof(Padding));
                }
            }
        }
        public double CornerRadius
        {
            get { return _CornerRadius; }
            set
            {
                if (_CornerRadius != value)
                {
                    _CornerRadius = value;
                    OnPropertyChanged(nameof(CornerRadius));
                }
            }
        }

        /// <summary>
        /// Returns JsonSerializeClass.DeepCopy.Clone's result for this instance; since Height is
        /// not stored, any copy derives it from its own Width and AspectRatio.
        /// </summary>
        public ControlState DeepCopy()
        {
            return JsonSerializeClass.DeepCopy.Clone(this);
        }
    }
}
