/*
 * Stores a panel's offsets, border, margin, background, corner radius and shadow as bindable
 * properties. Their setters call OnPropertyChanged only when the value actually changes. The
 * constructor seeds default styling, and DeepCopy returns a copy produced by JsonSerializeClass.
 */
using Ixviro.Common;

namespace Ixviro.Models
{
    public class PanelState : BindableBase
    {
        /// <summary>
        /// Both colours start as "#00FFFFFF", ARGB hex with a zero alpha byte, so border and
        /// background stay fully transparent until set. The other defaults are a 1-unit border,
        /// corner radius 10, margin 5 and a shadow.
        /// </summary>
        public PanelState()
        {
            BorderColor = "#00FFFFFF";
            Background="#00FFFFFF";
            BorderThickness = 1;
            CornerRadius = 10;
            Margin = 5;
            HasShadow = true;
        }

        private double _Left;
        private double _Top;
        private string _BorderColor;
        private double _BorderThickness;
        private double _Margin;
        private string _Background;
        private double _CornerRadius;
        private bool _HasShadow;

        /// <summary>
        /// The double setters compare with !=, so assigning the same number raises nothing.
        /// Assigning NaN counts as a change every time, because NaN never equals itself.
        /// </summary>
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
        public double Margin
        {
            get { return _Margin; }
            set
            {
                if (_Margin != value)
                {
                    _Margin = value;
                    OnPropertyChanged(nameof(Margin));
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
                    // Also announces the name BackgroundBrush, so anything bound under that name
                    // re-reads after Background changes.
                    OnPropertyChanged("BackgroundBrush");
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
        public bool HasShadow
        {
            get { return _HasShadow; }
            set
            {
                if (_HasShadow != value)
                {
                    _HasShadow = value;
                    OnPropertyChanged(nameof(HasShadow));
                }
            }
        }

        /// <summary>
        /// Delegates copying to JsonSerializeClass.DeepCopy.Clone and returns its result unchanged,
        /// so the copy rules live in that method.
        /// </summary>
        public PanelState DeepCopy()
        {
            return JsonSerializeClass.DeepCopy.Clone(this);
        }
    }
}
