using System.Windows;

namespace Ixviro.Common
{
    /// <summary>
    /// Freezable proxy that exposes a bindable Data object.
    /// </summary>
    public class BindingProxy : Freezable
    {
        /// <summary>
        /// Allows for creating instances of class.
        /// </summary>
        /// <returns></returns>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }
        /// <summary>
        /// Represents object type dependency  property which needs to be bound.
        /// </summary>
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));

        public object Data
        {
            get
            {
                return GetValue(DataProperty);
            }
            set { SetValue(DataProperty, value); }
        }
    }
}
